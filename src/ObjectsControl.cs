/*
 * Shows a wizard page of check boxes, in five group boxes, for choosing which kinds of database
 * objects and details get documented, plus a dialog for excluding single objects. The
 * DocumentDetail property turns the check boxes into one flag value and back, so callers save and
 * restore the whole choice through that value. The exclude button merges objects named in the
 * wizard's config file with the objects Util.GetAllObjects reports for the connection. It shows
 * them in a two-list MultiSelect dialog and, on OK, stores the two sides in the excluded and
 * included lists. Those lists and ObjectsChosen persist between clicks, so a later click restores
 * the earlier split. Two change handlers keep the parse DDL and WMI boxes tied to the dependencies
 * and server properties boxes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;

using Syrenor.Visible;

namespace Syrenor.SqlSpec
{
	/// <summary>
	/// Hosted by a PanelWizard, whose ShowProgress receives enumeration errors and whose
	/// optionalSettings2.ConfigFile supplies file-based excludes. The connection used to list
	/// server objects comes from the IConnectionStringProvider passed to the constructor.
	/// </summary>
	internal class ObjectsControl : UserControl
	{
		/// <summary>
		/// False until the user first confirms the exclude dialog with OK; a cancelled dialog or an
		/// enumeration error leaves it unchanged.
		/// </summary>
		public bool ObjectsChosen { get { return objectsChosen; } }
		/// <summary>
		/// Returns the field itself rather than a copy, so its contents change each time the
		/// exclude dialog is confirmed; it is empty until then.
		/// </summary>
		public List<DatabaseObject> Excluded { get { return excluded; } }

		/// <summary>
		/// Objects on the right side of the exclude dialog at the last OK; read back to rebuild the
		/// right side on the next click.
		/// </summary>
		private List<DatabaseObject> excluded = new List<DatabaseObject>();
		/// <summary>
		/// Objects on the left side at the last OK; read only when the dialog is rebuilt.
		/// </summary>
		private List<DatabaseObject> included = new List<DatabaseObject>();
		private bool objectsChosen;
		private PanelWizard wizard;
		private IConnectionStringProvider provider;
		private string version;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private IContainer components;
		private CheckBox tables;
		private Label label1;
		private CheckBox procedures;
		private CheckBox views;
		private CheckBox functions;
		private CheckBox types;
		private CheckBox constraints;
		private CheckBox columnDetails;
		private CheckBox indexes;
		private CheckBox foreignKeys;
		private CheckBox triggers;
		private CheckBox rules;
		private CheckBox symmetricKeys;
		private CheckBox synonyms;
		private CheckBox asymmetricKeys;
		private CheckBox certificates;
		private CheckBox roles;
		private CheckBox logins;
		private CheckBox databaseProperties;
		private CheckBox users;
		private CheckBox serverProperties;
		private CheckBox defaults;
		private CheckBox materializedViews;
		private CheckBox endpoints;
		private CheckBox jobs;
		private CheckBox permissions;
		private CheckBox miningStructures;
		private CheckBox dimensions;
		private CheckBox dataSources;
		private CheckBox cubes;
		private CheckBox dataSourceViews;
		private CheckBox domains;
		private CheckBox sequences;
		private CheckBox packages;
		private CheckBox xmlSchemaCollections;
		private CheckBox assemblies;
		private CheckBox schemas;
		private Button excludeObjects;
		private GroupBox analysisServer;
		private GroupBox sqlserver;
		private GroupBox other;
		private GroupBox security;
		private GroupBox general;
		private CheckBox tableUsage;
		private CheckBox dependencies;
		private CheckBox statistics;
		private CheckBox policies;
		private CheckBox fulltext;
		private CheckBox partitions;
		private CheckBox extendedProperties;
		private Button uncheckAll;
		private Button checkAll;
		private CheckBox systemObjects;
		private CheckBox ddl;
		private CheckBox columnDependencies;
		private CheckBox objectSizes;
		private CheckBox createdModified;
		private CheckBox crossServerDependency;
		private CheckBox crossDatabaseDependency;
		private CheckBox paramOverview;
		private CheckBox columnOverview;
		private CheckBox objectProperties;
		/// <summary>
		/// Enabled only while dependencies is checked; see dependencies_CheckedChanged.
		/// </summary>
		private CheckBox parseDdl;
		private CheckBox hiddenObjects;
		private CheckBox reports;
		private CheckBox usage;
		/// <summary>
		/// Enabled only while serverProperties is checked; see serverProperties_CheckedChanged.
		/// </summary>
		private CheckBox wmi;
		private CheckBox messages;
		private CheckBox schemaDependency;
		/// <summary>
		/// Sits directly on the control, not in a group box, so check all and uncheck all leave it
		/// alone; it has no flag in DocumentDetail.
		/// </summary>
		private CheckBox startExcluded;

		#region Constructor and Dispose

		/// <summary>
		/// InitializeComponent must run before the tool tips are attached, because it creates the
		/// controls they attach to.
		/// </summary>
		public ObjectsControl(string version, PanelWizard wizard, IConnectionStringProvider provider)
		{
			this.wizard = wizard;
			this.version = version;
			this.provider = provider;

			InitializeComponent();

			// Tooltips
			components = new System.ComponentModel.Container();
			// components is still null after InitializeComponent, so the container created just
			// above holds every tool tip and is what Dispose later releases.
			Util.CreateToolTip(components, excludeObjects, "Click here to exclude objects from being documented.");
			Util.CreateToolTip(components, analysisServer, "This box contains object types specific to OLAP servers, such as Analysis Server.");
			Util.CreateToolTip(components, assemblies, "Check this to document assemblies.");
			Util.CreateToolTip(components, asymmetricKeys, "Check this to document asymmetric keys.");
			Util.CreateToolTip(components, certificates, "Check this to document certificates.");
			Util.CreateToolTip(components, columnDetails, "Check this for detailed information on each column in each table and view.");
			Util.CreateToolTip(components, constraints, "Check this to document all constraints in your database.");
			Util.CreateToolTip(components, cubes, "Check this to document cubes.");
			Util.CreateToolTip(components, databaseProperties, "Check this to document database level properties.");
			Util.CreateToolTip(components, dataSources, "Check this to document data sources in your Analysis Server database.");
			Util.CreateToolTip(components, dataSourceViews, "Check this to document data source views.");
			Util.CreateToolTip(components, defaults, "Check this to document defaults.");
			Util.CreateToolTip(components, dependencies, "Check this to document dependencies between objects in a database.");
			Util.CreateToolTip(components, dimensions, "Check this to document dimensions in your Analysis Server database.");
			Util.CreateToolTip(components, domains, "Check this to document domains.");
			Util.CreateToolTip(components, endpoints, "Check this to document endpoints.");
			Util.CreateToolTip(components, foreignKeys, "Check this to document foreign keys between tables.");
			Util.CreateToolTip(components, functions, "Check this to document user defined functions.");
			Util.CreateToolTip(components, general, "This box contains objects common to many different DBMS.");
			Util.CreateToolTip(components, indexes, "Check this to document indexes.");
			Util.CreateToolTip(components, jobs, "Check this to document SQL Server Agent Jobs.");
			Util.CreateToolTip(components, logins, "Check this to document logins.");
			Util.CreateToolTip(components, materializedViews, "Check this to document materialized view and/or materialized query tables.");
			Util.CreateToolTip(components, miningStructures, "Check to document mining structures in Analysis Server.");
			Util.CreateToolTip(components, other, "This box contains object types supported by some DBMS.");
			Util.CreateToolTip(components, packages, "Check to document packages.");
			Util.CreateToolTip(components, permissions, "Check to document permissions on various objects.");
			Util.CreateToolTip(components, procedures, "Check to document stored procedures.");
			Util.CreateToolTip(components, roles, "Check to document roles.");
			Util.CreateToolTip(components, rules, "Check to document rules.");
			Util.CreateToolTip(components, schemas, "Check to document schemas (SQL Server).");
			Util.CreateToolTip(components, security, "This box contains security related objects.");
			Util.CreateToolTip(components, sequences, "Check to document sequences.");
			Util.CreateToolTip(components, serverProperties, "Check to document server level properties.");
			Util.CreateToolTip(components, sqlserver, "This box contains objects specific to SQL Server.");
			Util.CreateToolTip(components, statistics, "Check to document statistics (SQL Server only for now).");
			Util.CreateToolTip(components, symmetricKeys, "Check to document symmetric keys.");
			Util.CreateToolTip(components, synonyms, "Check to document synonyms.");
			Util.CreateToolTip(components, tables, "Check to document tables.");
			Util.CreateToolTip(components, tableUsage, "Check to document which tables are used by views, procs, and functions.");
			Util.CreateToolTip(components, triggers, "Check to document triggers.");
			Util.CreateToolTip(components, types, "Check to document user defined types.");
			Util.CreateToolTip(components, users, "Check to document database users.");
			Util.CreateToolTip(components, views, "Check to document views.");
			Util.CreateToolTip(components, xmlSchemaCollections, "Check to document xml schema collections.");

			Util.CreateToolTip(components, fulltext, "Check to document full text catalogs and indexes.");
			Util.CreateToolTip(components, policies, "Check to document policies (Oracle).");
			Util.CreateToolTip(components, partitions, "Check to document partition schemes and partition functions.");
			Util.CreateToolTip(components, systemObjects, "Check to document system objects.");
			Util.CreateToolTip(components, ddl, "Check to document data definition language (DDL) scripts for objects.");
			Util.CreateToolTip(components, columnDependencies, "Check to document column level dependency information.");
			Util.CreateToolTip(components, objectSizes, "Check to document sizes of tables, indexes, views, etc.");
			Util.CreateToolTip(components, createdModified, "Check to document the created and modified dates of various objects.");
			Util.CreateToolTip(components, crossDatabaseDependency, "Check to document dependencies between objects in different databases on the same server.");
			Util.CreateToolTip(components, crossServerDependency, "Check to document dependencies between objects on different servers.");
			Util.CreateToolTip(components, paramOverview, "Check to create a page with details about every parameter in every procedure or function.");
			Util.CreateToolTip(components, columnOverview, "Check to create a page with details about every column in every table or view.");
			Util.CreateToolTip(components, objectProperties, "Check to document detailed properties about objects such as tables, views, and stored procedures.");
			// The \r\n breaks split this tool tip over three lines.
			Util.CreateToolTip(components, parseDdl, "If checked, SqlSpec will parse the DDL of each object to look for dependencies.\r\n" +
				"This has a performance impact on databases with large number of objects because\r\n" +
				"parsing DDL for thousands of objects can take a while.");
			Util.CreateToolTip(components, hiddenObjects, "If checked, hidden objects will be documented (such as queries beginning with '~sq' in MS Access).");
			Util.CreateToolTip(components, reports, "If checked, reports will be documented (such as for MS Reporting Services).");
			Util.CreateToolTip(components, usage, "If checked, code samples for stored procedures and functions will be generated.");
			Util.CreateToolTip(components, wmi, "If checked, various server properties will be collected using WMI.");
			Util.CreateToolTip(components, messages, "If checked, user defined messages will be documented.");
			Util.CreateToolTip(components, extendedProperties, "If checked, extended properties will be documented.");
			Util.CreateToolTip(components, schemaDependency, "If checked, dependencies between objects and the schemas they belong to will be created (SQL Server only).");
			Util.CreateToolTip(components, startExcluded, "If checked, objects will start out in the 'excluded' listview when you click the 'exclude objects...' button, instead of the 'included' listview.");
		}
		#endregion //  Constructor and Dispose

		/// <summary>
		/// Maps each check box to one DocumentDetail flag. The startExcluded box has no flag and
		/// stays outside this value.
		/// </summary>
		public DocumentDetail DocumentDetail
		{
			get
			{
				// Starts from None and ORs in one flag for each checked box, so with every box
				// unchecked the result is None. A checked box counts even while disabled, but both
				// handlers uncheck a box when they disable it.
				DocumentDetail bits = DocumentDetail.None;

				if (assemblies.Checked) bits |= DocumentDetail.Assembly;
				if (asymmetricKeys.Checked) bits |= DocumentDetail.AsymmetricKey;
				if (certificates.Checked) bits |= DocumentDetail.Certificate;
				if (columnDetails.Checked) bits |= DocumentDetail.ColumnDetails;
				if (constraints.Checked) bits |= DocumentDetail.Constraint;
				if (cubes.Checked) bits |= DocumentDetail.Cube;
				if (databaseProperties.Checked) bits |= DocumentDetail.DatabaseProperty;
				if (dataSources.Checked) bits |= DocumentDetail.DataSource;
				if (dataSourceViews.Checked) bits |= DocumentDetail.DataSourceView;
				if (defaults.Checked) bits |= DocumentDetail.Default;
				if (dependencies.Checked) bits |= DocumentDetail.Dependency;
				if (dimensions.Checked) bits |= DocumentDetail.Dimension;
				if (domains.Checked) bits |= DocumentDetail.Domain;
				if (endpoints.Checked) bits |= DocumentDetail.Endpoint;
				if (foreignKeys.Checked) bits |= DocumentDetail.ForeignKey;
				if (functions.Checked) bits |= DocumentDetail.Function;
				if (indexes.Checked) bits |= DocumentDetail.Index;
				if (jobs.Checked) bits |= DocumentDetail.Job;
				if (logins.Checked) bits |= DocumentDetail.Login;
				if (materializedViews.Checked) bits |= DocumentDetail.MaterializedView;
				if (miningStructures.Checked) bits |= DocumentDetail.MiningStructure;
				if (packages.Checked) bits |= DocumentDetail.Package;
				if (permissions.Checked) bits |= DocumentDetail.Permission;
				if (procedures.Checked) bits |= DocumentDetail.Procedure;
				if (roles.Checked) bits |= DocumentDetail.Role;
				if (rules.Checked) bits |= DocumentDetail.Rule;
				if (schemas.Checked) bits |= DocumentDetail.Schema;
				if (sequences.Checked) bits |= DocumentDetail.Sequence;
				if (serverProperties.Checked) bits |= DocumentDetail.ServerProperty;
				if (statistics.Checked) bits |= DocumentDetail.Statistic;
				if (symmetricKeys.Checked) bits |= DocumentDetail.SymmetricKey;
				if (synonyms.Checked) bits |= DocumentDetail.Synonym;
				if (tables.Checked) bits |= DocumentDetail.Table;
				if (tableUsage.Checked) bits |= DocumentDetail.TableUsage;
				if (triggers.Checked) bits |= DocumentDetail.Trigger;
				if (users.Checked) bits |= DocumentDetail.User;
				if (types.Checked) bits |= DocumentDetail.UserDefinedType;
				if (views.Checked) bits |= DocumentDetail.View;
				if (xmlSchemaCollections.Checked) bits |= DocumentDetail.XmlSchemaCollection;

				if (fulltext.Checked) bits |= DocumentDetail.Fulltext;
				if (partitions.Checked) bits |= DocumentDetail.Partition;
				if (policies.Checked) bits |= DocumentDetail.Policy;
				if (extendedProperties.Checked) bits |= DocumentDetail.ExtendedProperty;
				if (systemObjects.Checked) bits |= DocumentDetail.SystemObject;
				if (hiddenObjects.Checked) bits |= DocumentDetail.HiddenObject;
				if (ddl.Checked) bits |= DocumentDetail.DDL;
				if (columnDependencies.Checked) bits |= DocumentDetail.ColumnDependency;
				if (objectSizes.Checked) bits |= DocumentDetail.ObjectSize;
				if (createdModified.Checked) bits |= DocumentDetail.CreatedModified;
				if (crossServerDependency.Checked) bits |= DocumentDetail.CrossServerDependency;
				if (crossDatabaseDependency.Checked) bits |= DocumentDetail.CrossDatabaseDependency;
				if (schemaDependency.Checked) bits |= DocumentDetail.SchemaDependency;
				if (columnOverview.Checked) bits |= DocumentDetail.ColumnOverview;
				if (paramOverview.Checked) bits |= DocumentDetail.ParameterOverview;
				if (objectProperties.Checked) bits |= DocumentDetail.ObjectProperties;
				if (parseDdl.Checked) bits |= DocumentDetail.ParseDdlForDependency;
				if (reports.Checked) bits |= DocumentDetail.Report;
				if (usage.Checked) bits |= DocumentDetail.Usage;
				if (wmi.Checked) bits |= DocumentDetail.Wmi;
				if (messages.Checked) bits |= DocumentDetail.Message;

				return bits;
			}
			// Sets every box from its flag, so any flag missing from value unchecks the matching
			// box. Assigning Checked raises CheckedChanged only when the state actually changes,
			// and that event drives the two dependent handlers.
			set
			{
				messages.Checked = ((value & DocumentDetail.Message) != 0);
				// wmi is assigned before serverProperties. If serverProperties then changes from
				// checked to unchecked, its handler clears and disables wmi whatever the Wmi flag
				// said. Example: starting from the designer defaults, a value with Wmi but no
				// ServerProperty ends with wmi unchecked.
				wmi.Checked = ((value & DocumentDetail.Wmi) != 0);
				reports.Checked = ((value & DocumentDetail.Report) != 0);
				columnDependencies.Checked = ((value & DocumentDetail.ColumnDependency) != 0);
				assemblies.Checked = ((value & DocumentDetail.Assembly) != 0);
				asymmetricKeys.Checked = ((value & DocumentDetail.AsymmetricKey) != 0);
				certificates.Checked = ((value & DocumentDetail.Certificate) != 0);
				columnDetails.Checked = ((value & DocumentDetail.ColumnDetails) != 0);
				constraints.Checked = ((value & DocumentDetail.Constraint) != 0);
				cubes.Checked = ((value & DocumentDetail.Cube) != 0);
				databaseProperties.Checked = ((value & DocumentDetail.DatabaseProperty) != 0);
				dataSources.Checked = ((value & DocumentDetail.DataSource) != 0);
				dataSourceViews.Checked = ((value & DocumentDetail.DataSourceView) != 0);
				defaults.Checked = ((value & DocumentDetail.Default) != 0);
				// Assigned before parseDdl below, so the dependencies handler has already enabled
				// or disabled parseDdl by the time its Checked is set.
				dependencies.Checked = ((value & DocumentDetail.Dependency) != 0);
				dimensions.Checked = ((value & DocumentDetail.Dimension) != 0);
				domains.Checked = ((value & DocumentDetail.Domain) != 0);
				endpoints.Checked = ((value & DocumentDetail.Endpoint) != 0);
				foreignKeys.Checked = ((value & DocumentDetail.ForeignKey) != 0);
				functions.Checked = ((value & DocumentDetail.Function) != 0);
				indexes.Checked = ((value & DocumentDetail.Index) != 0);
				jobs.Checked = ((value & DocumentDetail.Job) != 0);
				logins.Checked = ((value & DocumentDetail.Login) != 0);
				materializedViews.Checked = ((value & DocumentDetail.MaterializedView) != 0);
				miningStructures.Checked = ((value & DocumentDetail.MiningStructure) != 0);
				packages.Checked = ((value & DocumentDetail.Package) != 0);
				permissions.Checked = ((value & DocumentDetail.Permission) != 0);
				procedures.Checked = ((value & DocumentDetail.Procedure) != 0);
				roles.Checked = ((value & DocumentDetail.Role) != 0);
				rules.Checked = ((value & DocumentDetail.Rule) != 0);
				schemas.Checked = ((value & DocumentDetail.Schema) != 0);
				sequences.Checked = ((value & DocumentDetail.Sequence) != 0);
				serverProperties.Checked = ((value & DocumentDetail.ServerProperty) != 0);
				statistics.Checked = ((value & DocumentDetail.Statistic) != 0);
				symmetricKeys.Checked = ((value & DocumentDetail.SymmetricKey) != 0);
				synonyms.Checked = ((value & DocumentDetail.Synonym) != 0);
				tables.Checked = ((value & DocumentDetail.Table) != 0);
				tableUsage.Checked = ((value & DocumentDetail.TableUsage) != 0);
				triggers.Checked = ((value & DocumentDetail.Trigger) != 0);
				users.Checked = ((value & DocumentDetail.User) != 0);
				types.Checked = ((value & DocumentDetail.UserDefinedType) != 0);
				views.Checked = ((value & DocumentDetail.View) != 0);
				xmlSchemaCollections.Checked = ((value & DocumentDetail.XmlSchemaCollection) != 0);

				fulltext.Checked = ((value & DocumentDetail.Fulltext) != 0);
				partitions.Checked = ((value & DocumentDetail.Partition) != 0);
				policies.Checked = ((value & DocumentDetail.Policy) != 0);
				extendedProperties.Checked = ((value & DocumentDetail.ExtendedProperty) != 0);
				systemObjects.Checked = ((value & DocumentDetail.SystemObject) != 0);
				hiddenObjects.Checked = ((value & DocumentDetail.HiddenObject) != 0);
				ddl.Checked = ((value & DocumentDetail.DDL) != 0);
				objectSizes.Checked = ((value & DocumentDetail.ObjectSize) != 0);
				createdModified.Checked = ((value & DocumentDetail.CreatedModified) != 0);
				crossDatabaseDependency.Checked = ((value & DocumentDetail.CrossDatabaseDependency) != 0);
				crossServerDependency.Checked = ((value & DocumentDetail.CrossServerDependency) != 0);
				columnOverview.Checked = ((value & DocumentDetail.ColumnOverview) != 0);
				paramOverview.Checked = ((value & DocumentDetail.ParameterOverview) != 0);
				objectProperties.Checked = ((value & DocumentDetail.ObjectProperties) != 0);
				// Needs both flags. ParseDdlForDependency without Dependency gives an unchecked
				// box, which keeps the rule that parse DDL is on only while dependencies is.
				parseDdl.Checked = (((value & DocumentDetail.ParseDdlForDependency) != 0) && ((value & DocumentDetail.Dependency) != 0));
				usage.Checked = ((value & DocumentDetail.Usage) != 0);
				schemaDependency.Checked = ((value & DocumentDetail.SchemaDependency) != 0);
			}
		}

		/// <summary>
		/// Passes the message and the bold flag straight to the wizard's progress display.
		/// </summary>
		void ShowProgress(string message, bool bold)
		{
			wizard.ShowProgress(message, bold);
		}

		/// <summary>
		/// Builds both sides of the exclude dialog from three sources: excludes read from the
		/// config file, every object the server reports, and the split kept from the last OK. Each
		/// membership test uses List.Contains, so it depends on how DatabaseObject defines equality
		/// and scans the whole list.
		/// </summary>
		private void excludeObjects_Click(object sender, EventArgs ea)
		{
			// The wait cursor covers the file read and the server enumeration; the finally block
			// below puts the default cursor back.
			Cursor = Cursors.WaitCursor;
			List<DatabaseObject> excludeList = new List<DatabaseObject>();

			// Get list from file
			if (!String.IsNullOrEmpty(wizard.optionalSettings2.ConfigFile))
			{
				// Any failure here, such as an unreadable file, a missing attribute or an unknown
				// platform name, is caught and ignored. Entries added before the failure stay in
				// excludeList, and the dialog still opens.
				try
				{
					XmlDocument doc = new XmlDocument();
					doc.Load(wizard.optionalSettings2.ConfigFile);
					// Each matched element is an object inside a database element inside a server
					// element; its ancestors supply the schema, server and platform values.
					XmlNodeList nodes = doc.SelectNodes("/SqlSpec/exclude/server/database/object");

					for (int i = 0; i < nodes.Count; i++)
					{
						// Code-only excludes do not appear in the GUI list
						bool excludeCodeOnly = (nodes[i].Attributes["excludeCodeOnly"] != null &&
							nodes[i].Attributes["excludeCodeOnly"].Value == "true");

						if (!excludeCodeOnly)
						{
							// name and xtype must be present; a missing one throws and ends the
							// loop through the empty catch.
							string name = nodes[i].Attributes["name"].Value;
							string xtype = nodes[i].Attributes["xtype"].Value;
							// The schema value is the parent element's name attribute.
							string schema = nodes[i].ParentNode.Attributes["name"].Value;
							// The server name is normalized by Util.FixLocalServerName. The
							// platform comes from the grandparent's type attribute, and Enum.Parse
							// with this overload is case-sensitive and throws on a name Platform
							// does not define.
							string server = Util.FixLocalServerName(nodes[i].ParentNode.ParentNode.Attributes["name"].Value);
							Platform type = (Platform)Enum.Parse(typeof(Platform), nodes[i].ParentNode.ParentNode.Attributes["type"].Value);

							excludeList.Add(new DatabaseObject(type, server, schema, xtype, name));
						}
					}
				}
				catch { }
			}

			List<DatabaseObject> allObjects = null;
			// On failure the message goes to the wizard's progress display and the click ends with
			// the stored choice unchanged.
			try
			{
				allObjects = Util.GetAllObjects(provider);
			}
			catch (Exception x)
			{
				wizard.ShowProgress(
					Util.GetExceptionMessage("Error occured while enumerating objects on the server.", x), true);
				Cursor = Cursors.Default;
				return;
			}
			finally
			{
				Cursor = Cursors.Default;
			}

			// The click stops here only when both lists are empty; config excludes alone are
			// enough to open the dialog.
			if (excludeList.Count == 0 && allObjects.Count == 0)
			{
				MessageBox.Show("No objects found to select from.");
				return;
			}

			using (MultiSelect ms = new MultiSelect(MultiSelectMode.ObjectExcluder))
			{
				// objectsChosen stays false until an OK, so this first-time branch runs again
				// after every cancelled dialog.
				if (!objectsChosen)
				{
					// First time: all objects go to one side, configured excludes go to the right
					ms.LeftList = (startExcluded.Checked)
						? new List<DatabaseObject>()
						: allObjects;

					// With startExcluded checked, every server object starts on the right and the
					// left side starts empty.
					ms.RightList = (startExcluded.Checked)
						? allObjects
						: new List<DatabaseObject>();

					// Each config exclude ends up on the right once, even if the server did not
					// report it. Example: the server reports A and B, the file excludes B and C,
					// and startExcluded is unchecked, so the left holds A and the right holds B
					// and C.
					foreach (DatabaseObject o in excludeList)
					{
						if (ms.LeftList.Contains(o))
							ms.LeftList.Remove(o);
						if (!ms.RightList.Contains(o))
							ms.RightList.Add(o);
					}
				}
				else
				{
					// Restore the previous choice
					List<DatabaseObject> left = new List<DatabaseObject>();
					List<DatabaseObject> right = new List<DatabaseObject>();

					// A previously included object stays on the left if the server still reports
					// it or the config file lists it. An included object found in neither source
					// is dropped.
					foreach (DatabaseObject o in included)
					{
						if (allObjects.Contains(o))
							left.Add(o);
						else if (excludeList.Contains(o))
							left.Add(o);
					}

					// A server object not yet placed keeps the right side if it was excluded last
					// time; a newly reported object goes to the side startExcluded selects.
					foreach (DatabaseObject o in allObjects)
					{
						if (!left.Contains(o))
						{
							if (excluded.Contains(o))
								right.Add(o);
							else if (startExcluded.Checked)
								right.Add(o);
							else
								left.Add(o);
						}
					}

					// Config-file excludes not already on the left go to the right, whether or not
					// they were excluded last time. An object already on the right, such as one
					// also reported by the server, is not added a second time.
					foreach (DatabaseObject o in excludeList)
					{
						if (!left.Contains(o) && !right.Contains(o))
						{
							if (excluded.Contains(o))
								right.Add(o);
							else
								right.Add(o);
						}
					}
					// Example: the last OK left A included and B excluded, the server now reports
					// A, B and D, and startExcluded is unchecked. The left becomes A and D, and
					// the right becomes B.
					ms.LeftList = left;
					ms.RightList = right;
				}

				// Called only after both lists have been assigned.
				ms.PopulateListViews();

				// Only OK commits. Both stored lists are replaced with the dialog's final sides
				// and objectsChosen is set, so the next click takes the restore branch. Any other
				// result keeps the earlier choice.
				if (DialogResult.OK == ms.ShowDialog())
				{
					excluded.Clear();
					included.Clear();
					excluded.AddRange(ms.RightList);
					included.AddRange(ms.LeftList);
					objectsChosen = true;
				}
			}
		}

		private void checkAll_Click(object sender, EventArgs e)
		{
			SetAllCheckboxes(true);
		}

		private void uncheckAll_Click(object sender, EventArgs e)
		{
			SetAllCheckboxes(false);
		}

		/// <summary>
		/// Visits only check boxes placed directly in group boxes on this control, so startExcluded
		/// is skipped. In General, parseDdl and wmi come before dependencies and serverProperties.
		/// On uncheck all, the later handlers therefore clear and disable the earlier boxes. On
		/// check all, those boxes are checked possibly while disabled and then enabled again.
		/// </summary>
		private void SetAllCheckboxes(bool val)
		{
			foreach (Control c in Controls)
				if (c is GroupBox)
					foreach (Control inner in c.Controls)
						if (inner is CheckBox)
							((CheckBox)inner).Checked = val;
		}

		/// <summary>
		/// parse DDL is usable only while dependencies is checked. Unchecking dependencies both
		/// clears and disables it, so a parse without dependency gathering cannot stay selected.
		/// </summary>
		private void dependencies_CheckedChanged(object sender, EventArgs e)
		{
			if (dependencies.Checked)
			{
				parseDdl.Enabled = true;
			}
			else
			{
				parseDdl.Enabled = parseDdl.Checked = false;
			}
		}

		/// <summary>
		/// Applies the same rule to WMI and server properties: unchecking server properties clears
		/// and disables wmi, and checking it enables wmi without checking it.
		/// </summary>
		private void serverProperties_CheckedChanged(object sender, EventArgs e)
		{
			if (serverProperties.Checked)
			{
				wmi.Enabled = true;
			}
			else
			{
				wmi.Enabled = wmi.Checked = false;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// components holds the tool tips created in the constructor; it is null only if
				// disposal happens before that assignment.
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.tables = new System.Windows.Forms.CheckBox();
			this.label1 = new System.Windows.Forms.Label();
			this.procedures = new System.Windows.Forms.CheckBox();
			this.views = new System.Windows.Forms.CheckBox();
			this.functions = new System.Windows.Forms.CheckBox();
			this.types = new System.Windows.Forms.CheckBox();
			this.constraints = new System.Windows.Forms.CheckBox();
			this.columnDetails = new System.Windows.Forms.CheckBox();
			this.indexes = new System.Windows.Forms.CheckBox();
			this.foreignKeys = new System.Windows.Forms.CheckBox();
			this.triggers = new System.Windows.Forms.CheckBox();
			this.rules = new System.Windows.Forms.CheckBox();
			this.symmetricKeys = new System.Windows.Forms.CheckBox();
			this.synonyms = new System.Windows.Forms.CheckBox();
			this.asymmetricKeys = new System.Windows.Forms.CheckBox();
			this.certificates = new System.Windows.Forms.CheckBox();
			this.roles = new System.Windows.Forms.CheckBox();
			this.logins = new System.Windows.Forms.CheckBox();
			this.databaseProperties = new System.Windows.Forms.CheckBox();
			this.users = new System.Windows.Forms.CheckBox();
			this.serverProperties = new System.Windows.Forms.CheckBox();
			this.defaults = new System.Windows.Forms.CheckBox();
			this.materializedViews = new System.Windows.Forms.CheckBox();
			this.endpoints = new System.Windows.Forms.CheckBox();
			this.jobs = new System.Windows.Forms.CheckBox();
			this.permissions = new System.Windows.Forms.CheckBox();
			this.miningStructures = new System.Windows.Forms.CheckBox();
			this.dimensions = new System.Windows.Forms.CheckBox();
			this.dataSources = new System.Windows.Forms.CheckBox();
			this.cubes = new System.Windows.Forms.CheckBox();
			this.dataSourceViews = new System.Windows.Forms.CheckBox();
			this.domains = new System.Windows.Forms.CheckBox();
			this.sequences = new System.Windows.Forms.CheckBox();
			this.packages = new System.Windows.Forms.CheckBox();
			this.xmlSchemaCollections = new System.Windows.Forms.CheckBox();
			this.assemblies = new System.Windows.Forms.CheckBox();
			this.schemas = new System.Windows.Forms.CheckBox();
			this.excludeObjects = new System.Windows.Forms.Button();
			this.analysisServer = new System.Windows.Forms.GroupBox();
			this.sqlserver = new System.Windows.Forms.GroupBox();
			this.messages = new System.Windows.Forms.CheckBox();
			this.extendedProperties = new System.Windows.Forms.CheckBox();
			this.fulltext = new System.Windows.Forms.CheckBox();
			this.statistics = new System.Windows.Forms.CheckBox();
			this.partitions = new System.Windows.Forms.CheckBox();
			this.other = new System.Windows.Forms.GroupBox();
			this.reports = new System.Windows.Forms.CheckBox();
			this.security = new System.Windows.Forms.GroupBox();
			this.policies = new System.Windows.Forms.CheckBox();
			this.general = new System.Windows.Forms.GroupBox();
			this.schemaDependency = new System.Windows.Forms.CheckBox();
			this.wmi = new System.Windows.Forms.CheckBox();
			this.usage = new System.Windows.Forms.CheckBox();
			this.hiddenObjects = new System.Windows.Forms.CheckBox();
			this.parseDdl = new System.Windows.Forms.CheckBox();
			this.objectProperties = new System.Windows.Forms.CheckBox();
			this.paramOverview = new System.Windows.Forms.CheckBox();
			this.columnOverview = new System.Windows.Forms.CheckBox();
			this.crossServerDependency = new System.Windows.Forms.CheckBox();
			this.crossDatabaseDependency = new System.Windows.Forms.CheckBox();
			this.createdModified = new System.Windows.Forms.CheckBox();
			this.objectSizes = new System.Windows.Forms.CheckBox();
			this.columnDependencies = new System.Windows.Forms.CheckBox();
			this.ddl = new System.Windows.Forms.CheckBox();
			this.systemObjects = new System.Windows.Forms.CheckBox();
			this.tableUsage = new System.Windows.Forms.CheckBox();
			this.dependencies = new System.Windows.Forms.CheckBox();
			this.uncheckAll = new System.Windows.Forms.Button();
			this.checkAll = new System.Windows.Forms.Button();
			this.startExcluded = new System.Windows.Forms.CheckBox();
			this.analysisServer.SuspendLayout();
			this.sqlserver.SuspendLayout();
			this.other.SuspendLayout();
			this.security.SuspendLayout();
			this.general.SuspendLayout();
			this.SuspendLayout();
			// 
			// tables
			// 
			this.tables.AutoSize = true;
			this.tables.Checked = true;
			this.tables.CheckState = System.Windows.Forms.CheckState.Checked;
			this.tables.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.tables.Location = new System.Drawing.Point(8, 24);
			this.tables.Name = "tables";
			this.tables.Size = new System.Drawing.Size(57, 20);
			this.tables.TabIndex = 0;
			this.tables.Text = "tables";
			this.tables.UseVisualStyleBackColor = true;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Font = new System.Drawing.Font("Trebuchet MS", 12F);
			this.label1.Location = new System.Drawing.Point(4, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(392, 22);
			this.label1.TabIndex = 0;
			this.label1.Text = "Choose the objects that you want to document here:";
			// 
			// procedures
			// 
			this.procedures.AutoSize = true;
			this.procedures.Checked = true;
			this.procedures.CheckState = System.Windows.Forms.CheckState.Checked;
			this.procedures.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.procedures.Location = new System.Drawing.Point(8, 64);
			this.procedures.Name = "procedures";
			this.procedures.Size = new System.Drawing.Size(84, 20);
			this.procedures.TabIndex = 2;
			this.procedures.Text = "procedures";
			this.procedures.UseVisualStyleBackColor = true;
			// 
			// views
			// 
			this.views.AutoSize = true;
			this.views.Checked = true;
			this.views.CheckState = System.Windows.Forms.CheckState.Checked;
			this.views.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.views.Location = new System.Drawing.Point(8, 44);
			this.views.Name = "views";
			this.views.Size = new System.Drawing.Size(55, 20);
			this.views.TabIndex = 1;
			this.views.Text = "views";
			this.views.UseVisualStyleBackColor = true;
			// 
			// functions
			// 
			this.functions.AutoSize = true;
			this.functions.Checked = true;
			this.functions.CheckState = System.Windows.Forms.CheckState.Checked;
			this.functions.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.functions.Location = new System.Drawing.Point(8, 84);
			this.functions.Name = "functions";
			this.functions.Size = new System.Drawing.Size(74, 20);
			this.functions.TabIndex = 3;
			this.functions.Text = "functions";
			this.functions.UseVisualStyleBackColor = true;
			// 
			// types
			// 
			this.types.AutoSize = true;
			this.types.Checked = true;
			this.types.CheckState = System.Windows.Forms.CheckState.Checked;
			this.types.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.types.Location = new System.Drawing.Point(8, 104);
			this.types.Name = "types";
			this.types.Size = new System.Drawing.Size(55, 20);
			this.types.TabIndex = 4;
			this.types.Text = "types";
			this.types.UseVisualStyleBackColor = true;
			// 
			// constraints
			// 
			this.constraints.AutoSize = true;
			this.constraints.Checked = true;
			this.constraints.CheckState = System.Windows.Forms.CheckState.Checked;
			this.constraints.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.constraints.Location = new System.Drawing.Point(8, 124);
			this.constraints.Name = "constraints";
			this.constraints.Size = new System.Drawing.Size(85, 20);
			this.constraints.TabIndex = 5;
			this.constraints.Text = "constraints";
			this.constraints.UseVisualStyleBackColor = true;
			// 
			// columnDetails
			// 
			this.columnDetails.AutoSize = true;
			this.columnDetails.Checked = true;
			this.columnDetails.CheckState = System.Windows.Forms.CheckState.Checked;
			this.columnDetails.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.columnDetails.Location = new System.Drawing.Point(8, 164);
			this.columnDetails.Name = "columnDetails";
			this.columnDetails.Size = new System.Drawing.Size(97, 20);
			this.columnDetails.TabIndex = 7;
			this.columnDetails.Text = "column details";
			this.columnDetails.UseVisualStyleBackColor = true;
			// 
			// indexes
			// 
			this.indexes.AutoSize = true;
			this.indexes.Checked = true;
			this.indexes.CheckState = System.Windows.Forms.CheckState.Checked;
			this.indexes.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.indexes.Location = new System.Drawing.Point(8, 184);
			this.indexes.Name = "indexes";
			this.indexes.Size = new System.Drawing.Size(65, 20);
			this.indexes.TabIndex = 8;
			this.indexes.Text = "indexes";
			this.indexes.UseVisualStyleBackColor = true;
			// 
			// foreignKeys
			// 
			this.foreignKeys.AutoSize = true;
			this.foreignKeys.Checked = true;
			this.foreignKeys.CheckState = System.Windows.Forms.CheckState.Checked;
			this.foreignKeys.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.foreignKeys.Location = new System.Drawing.Point(8, 144);
			this.foreignKeys.Name = "foreignKeys";
			this.foreignKeys.Size = new System.Drawing.Size(89, 20);
			this.foreignKeys.TabIndex = 6;
			this.foreignKeys.Text = "foreign keys";
			this.foreignKeys.UseVisualStyleBackColor = true;
			// 
			// triggers
			// 
			this.triggers.AutoSize = true;
			this.triggers.Checked = true;
			this.triggers.CheckState = System.Windows.Forms.CheckState.Checked;
			this.triggers.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.triggers.Location = new System.Drawing.Point(156, 24);
			this.triggers.Name = "triggers";
			this.triggers.Size = new System.Drawing.Size(68, 20);
			this.triggers.TabIndex = 11;
			this.triggers.Text = "triggers";
			this.triggers.UseVisualStyleBackColor = true;
			// 
			// rules
			// 
			this.rules.AutoSize = true;
			this.rules.Checked = true;
			this.rules.CheckState = System.Windows.Forms.CheckState.Checked;
			this.rules.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.rules.Location = new System.Drawing.Point(156, 84);
			this.rules.Name = "rules";
			this.rules.Size = new System.Drawing.Size(51, 20);
			this.rules.TabIndex = 14;
			this.rules.Text = "rules";
			this.rules.UseVisualStyleBackColor = true;
			// 
			// symmetricKeys
			// 
			this.symmetricKeys.AutoSize = true;
			this.symmetricKeys.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.symmetricKeys.Location = new System.Drawing.Point(8, 104);
			this.symmetricKeys.Name = "symmetricKeys";
			this.symmetricKeys.Size = new System.Drawing.Size(105, 20);
			this.symmetricKeys.TabIndex = 4;
			this.symmetricKeys.Text = "symmetric keys";
			this.symmetricKeys.UseVisualStyleBackColor = true;
			// 
			// synonyms
			// 
			this.synonyms.AutoSize = true;
			this.synonyms.Checked = true;
			this.synonyms.CheckState = System.Windows.Forms.CheckState.Checked;
			this.synonyms.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.synonyms.Location = new System.Drawing.Point(156, 64);
			this.synonyms.Name = "synonyms";
			this.synonyms.Size = new System.Drawing.Size(75, 20);
			this.synonyms.TabIndex = 13;
			this.synonyms.Text = "synonyms";
			this.synonyms.UseVisualStyleBackColor = true;
			// 
			// asymmetricKeys
			// 
			this.asymmetricKeys.AutoSize = true;
			this.asymmetricKeys.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.asymmetricKeys.Location = new System.Drawing.Point(8, 124);
			this.asymmetricKeys.Name = "asymmetricKeys";
			this.asymmetricKeys.Size = new System.Drawing.Size(111, 20);
			this.asymmetricKeys.TabIndex = 5;
			this.asymmetricKeys.Text = "asymmetric keys";
			this.asymmetricKeys.UseVisualStyleBackColor = true;
			// 
			// certificates
			// 
			this.certificates.AutoSize = true;
			this.certificates.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.certificates.Location = new System.Drawing.Point(8, 84);
			this.certificates.Name = "certificates";
			this.certificates.Size = new System.Drawing.Size(87, 20);
			this.certificates.TabIndex = 3;
			this.certificates.Text = "certificates";
			this.certificates.UseVisualStyleBackColor = true;
			// 
			// roles
			// 
			this.roles.AutoSize = true;
			this.roles.Checked = true;
			this.roles.CheckState = System.Windows.Forms.CheckState.Checked;
			this.roles.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.roles.Location = new System.Drawing.Point(8, 64);
			this.roles.Name = "roles";
			this.roles.Size = new System.Drawing.Size(51, 20);
			this.roles.TabIndex = 2;
			this.roles.Text = "roles";
			this.roles.UseVisualStyleBackColor = true;
			// 
			// logins
			// 
			this.logins.AutoSize = true;
			this.logins.Checked = true;
			this.logins.CheckState = System.Windows.Forms.CheckState.Checked;
			this.logins.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.logins.Location = new System.Drawing.Point(8, 44);
			this.logins.Name = "logins";
			this.logins.Size = new System.Drawing.Size(55, 20);
			this.logins.TabIndex = 1;
			this.logins.Text = "logins";
			this.logins.UseVisualStyleBackColor = true;
			// 
			// databaseProperties
			// 
			this.databaseProperties.AutoSize = true;
			this.databaseProperties.Checked = true;
			this.databaseProperties.CheckState = System.Windows.Forms.CheckState.Checked;
			this.databaseProperties.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.databaseProperties.Location = new System.Drawing.Point(156, 144);
			this.databaseProperties.Name = "databaseProperties";
			this.databaseProperties.Size = new System.Drawing.Size(129, 20);
			this.databaseProperties.TabIndex = 17;
			this.databaseProperties.Text = "database properties";
			this.databaseProperties.UseVisualStyleBackColor = true;
			// 
			// users
			// 
			this.users.AutoSize = true;
			this.users.Checked = true;
			this.users.CheckState = System.Windows.Forms.CheckState.Checked;
			this.users.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.users.Location = new System.Drawing.Point(8, 24);
			this.users.Name = "users";
			this.users.Size = new System.Drawing.Size(54, 20);
			this.users.TabIndex = 0;
			this.users.Text = "users";
			this.users.UseVisualStyleBackColor = true;
			// 
			// serverProperties
			// 
			this.serverProperties.AutoSize = true;
			this.serverProperties.Checked = true;
			this.serverProperties.CheckState = System.Windows.Forms.CheckState.Checked;
			this.serverProperties.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.serverProperties.Location = new System.Drawing.Point(156, 164);
			this.serverProperties.Name = "serverProperties";
			this.serverProperties.Size = new System.Drawing.Size(116, 20);
			this.serverProperties.TabIndex = 18;
			this.serverProperties.Text = "server properties";
			this.serverProperties.UseVisualStyleBackColor = true;
			this.serverProperties.CheckedChanged += new System.EventHandler(this.serverProperties_CheckedChanged);
			// 
			// defaults
			// 
			this.defaults.AutoSize = true;
			this.defaults.Checked = true;
			this.defaults.CheckState = System.Windows.Forms.CheckState.Checked;
			this.defaults.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.defaults.Location = new System.Drawing.Point(156, 104);
			this.defaults.Name = "defaults";
			this.defaults.Size = new System.Drawing.Size(67, 20);
			this.defaults.TabIndex = 15;
			this.defaults.Text = "defaults";
			this.defaults.UseVisualStyleBackColor = true;
			// 
			// materializedViews
			// 
			this.materializedViews.AutoSize = true;
			this.materializedViews.Checked = true;
			this.materializedViews.CheckState = System.Windows.Forms.CheckState.Checked;
			this.materializedViews.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.materializedViews.Location = new System.Drawing.Point(8, 84);
			this.materializedViews.Name = "materializedViews";
			this.materializedViews.Size = new System.Drawing.Size(120, 20);
			this.materializedViews.TabIndex = 3;
			this.materializedViews.Text = "materialized views";
			this.materializedViews.UseVisualStyleBackColor = true;
			// 
			// endpoints
			// 
			this.endpoints.AutoSize = true;
			this.endpoints.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.endpoints.Location = new System.Drawing.Point(8, 144);
			this.endpoints.Name = "endpoints";
			this.endpoints.Size = new System.Drawing.Size(76, 20);
			this.endpoints.TabIndex = 6;
			this.endpoints.Text = "endpoints";
			this.endpoints.UseVisualStyleBackColor = true;
			// 
			// jobs
			// 
			this.jobs.AutoSize = true;
			this.jobs.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.jobs.Location = new System.Drawing.Point(8, 64);
			this.jobs.Name = "jobs";
			this.jobs.Size = new System.Drawing.Size(80, 20);
			this.jobs.TabIndex = 2;
			this.jobs.Text = "agent jobs";
			this.jobs.UseVisualStyleBackColor = true;
			// 
			// permissions
			// 
			this.permissions.AutoSize = true;
			this.permissions.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.permissions.Location = new System.Drawing.Point(8, 84);
			this.permissions.Name = "permissions";
			this.permissions.Size = new System.Drawing.Size(85, 20);
			this.permissions.TabIndex = 3;
			this.permissions.Text = "permissions";
			this.permissions.UseVisualStyleBackColor = true;
			// 
			// miningStructures
			// 
			this.miningStructures.AutoSize = true;
			this.miningStructures.Checked = true;
			this.miningStructures.CheckState = System.Windows.Forms.CheckState.Checked;
			this.miningStructures.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.miningStructures.Location = new System.Drawing.Point(8, 104);
			this.miningStructures.Name = "miningStructures";
			this.miningStructures.Size = new System.Drawing.Size(116, 20);
			this.miningStructures.TabIndex = 4;
			this.miningStructures.Text = "mining structures";
			this.miningStructures.UseVisualStyleBackColor = true;
			// 
			// dimensions
			// 
			this.dimensions.AutoSize = true;
			this.dimensions.Checked = true;
			this.dimensions.CheckState = System.Windows.Forms.CheckState.Checked;
			this.dimensions.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.dimensions.Location = new System.Drawing.Point(8, 84);
			this.dimensions.Name = "dimensions";
			this.dimensions.Size = new System.Drawing.Size(81, 20);
			this.dimensions.TabIndex = 3;
			this.dimensions.Text = "dimensions";
			this.dimensions.UseVisualStyleBackColor = true;
			// 
			// dataSources
			// 
			this.dataSources.AutoSize = true;
			this.dataSources.Checked = true;
			this.dataSources.CheckState = System.Windows.Forms.CheckState.Checked;
			this.dataSources.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.dataSources.Location = new System.Drawing.Point(8, 24);
			this.dataSources.Name = "dataSources";
			this.dataSources.Size = new System.Drawing.Size(92, 20);
			this.dataSources.TabIndex = 0;
			this.dataSources.Text = "data sources";
			this.dataSources.UseVisualStyleBackColor = true;
			// 
			// cubes
			// 
			this.cubes.AutoSize = true;
			this.cubes.Checked = true;
			this.cubes.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cubes.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.cubes.Location = new System.Drawing.Point(8, 64);
			this.cubes.Name = "cubes";
			this.cubes.Size = new System.Drawing.Size(56, 20);
			this.cubes.TabIndex = 2;
			this.cubes.Text = "cubes";
			this.cubes.UseVisualStyleBackColor = true;
			// 
			// dataSourceViews
			// 
			this.dataSourceViews.AutoSize = true;
			this.dataSourceViews.Checked = true;
			this.dataSourceViews.CheckState = System.Windows.Forms.CheckState.Checked;
			this.dataSourceViews.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.dataSourceViews.Location = new System.Drawing.Point(8, 44);
			this.dataSourceViews.Name = "dataSourceViews";
			this.dataSourceViews.Size = new System.Drawing.Size(118, 20);
			this.dataSourceViews.TabIndex = 1;
			this.dataSourceViews.Text = "data source views";
			this.dataSourceViews.UseVisualStyleBackColor = true;
			// 
			// domains
			// 
			this.domains.AutoSize = true;
			this.domains.Checked = true;
			this.domains.CheckState = System.Windows.Forms.CheckState.Checked;
			this.domains.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.domains.Location = new System.Drawing.Point(8, 64);
			this.domains.Name = "domains";
			this.domains.Size = new System.Drawing.Size(67, 20);
			this.domains.TabIndex = 2;
			this.domains.Text = "domains";
			this.domains.UseVisualStyleBackColor = true;
			// 
			// sequences
			// 
			this.sequences.AutoSize = true;
			this.sequences.Checked = true;
			this.sequences.CheckState = System.Windows.Forms.CheckState.Checked;
			this.sequences.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.sequences.Location = new System.Drawing.Point(8, 44);
			this.sequences.Name = "sequences";
			this.sequences.Size = new System.Drawing.Size(79, 20);
			this.sequences.TabIndex = 1;
			this.sequences.Text = "sequences";
			this.sequences.UseVisualStyleBackColor = true;
			// 
			// packages
			// 
			this.packages.AutoSize = true;
			this.packages.Checked = true;
			this.packages.CheckState = System.Windows.Forms.CheckState.Checked;
			this.packages.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.packages.Location = new System.Drawing.Point(8, 24);
			this.packages.Name = "packages";
			this.packages.Size = new System.Drawing.Size(74, 20);
			this.packages.TabIndex = 0;
			this.packages.Text = "packages";
			this.packages.UseVisualStyleBackColor = true;
			// 
			// xmlSchemaCollections
			// 
			this.xmlSchemaCollections.AutoSize = true;
			this.xmlSchemaCollections.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.xmlSchemaCollections.Location = new System.Drawing.Point(8, 44);
			this.xmlSchemaCollections.Name = "xmlSchemaCollections";
			this.xmlSchemaCollections.Size = new System.Drawing.Size(139, 20);
			this.xmlSchemaCollections.TabIndex = 1;
			this.xmlSchemaCollections.Text = "xml schema collections";
			this.xmlSchemaCollections.UseVisualStyleBackColor = true;
			// 
			// assemblies
			// 
			this.assemblies.AutoSize = true;
			this.assemblies.Checked = true;
			this.assemblies.CheckState = System.Windows.Forms.CheckState.Checked;
			this.assemblies.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.assemblies.Location = new System.Drawing.Point(8, 24);
			this.assemblies.Name = "assemblies";
			this.assemblies.Size = new System.Drawing.Size(79, 20);
			this.assemblies.TabIndex = 0;
			this.assemblies.Text = "assemblies";
			this.assemblies.UseVisualStyleBackColor = true;
			// 
			// schemas
			// 
			this.schemas.AutoSize = true;
			this.schemas.Checked = true;
			this.schemas.CheckState = System.Windows.Forms.CheckState.Checked;
			this.schemas.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.schemas.Location = new System.Drawing.Point(8, 104);
			this.schemas.Name = "schemas";
			this.schemas.Size = new System.Drawing.Size(69, 20);
			this.schemas.TabIndex = 4;
			this.schemas.Text = "schemas";
			this.schemas.UseVisualStyleBackColor = true;
			// 
			// excludeObjects
			// 
			this.excludeObjects.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.excludeObjects.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.excludeObjects.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.excludeObjects.Location = new System.Drawing.Point(642, 477);
			this.excludeObjects.Name = "excludeObjects";
			this.excludeObjects.Size = new System.Drawing.Size(131, 23);
			this.excludeObjects.TabIndex = 8;
			this.excludeObjects.Text = "exclude objects...";
			this.excludeObjects.UseVisualStyleBackColor = true;
			this.excludeObjects.Click += new System.EventHandler(this.excludeObjects_Click);
			// 
			// analysisServer
			// 
			this.analysisServer.Controls.Add(this.dataSources);
			this.analysisServer.Controls.Add(this.dataSourceViews);
			this.analysisServer.Controls.Add(this.cubes);
			this.analysisServer.Controls.Add(this.dimensions);
			this.analysisServer.Controls.Add(this.miningStructures);
			this.analysisServer.Font = new System.Drawing.Font("Trebuchet MS", 10F);
			this.analysisServer.ForeColor = System.Drawing.SystemColors.MenuText;
			this.analysisServer.Location = new System.Drawing.Point(180, 296);
			this.analysisServer.Name = "analysisServer";
			this.analysisServer.Size = new System.Drawing.Size(152, 128);
			this.analysisServer.TabIndex = 4;
			this.analysisServer.TabStop = false;
			this.analysisServer.Text = "OLAP";
			// 
			// sqlserver
			// 
			this.sqlserver.Controls.Add(this.messages);
			this.sqlserver.Controls.Add(this.extendedProperties);
			this.sqlserver.Controls.Add(this.fulltext);
			this.sqlserver.Controls.Add(this.statistics);
			this.sqlserver.Controls.Add(this.certificates);
			this.sqlserver.Controls.Add(this.asymmetricKeys);
			this.sqlserver.Controls.Add(this.symmetricKeys);
			this.sqlserver.Controls.Add(this.jobs);
			this.sqlserver.Controls.Add(this.endpoints);
			this.sqlserver.Controls.Add(this.xmlSchemaCollections);
			this.sqlserver.Controls.Add(this.assemblies);
			this.sqlserver.Font = new System.Drawing.Font("Trebuchet MS", 10F);
			this.sqlserver.ForeColor = System.Drawing.SystemColors.MenuText;
			this.sqlserver.Location = new System.Drawing.Point(508, 40);
			this.sqlserver.Name = "sqlserver";
			this.sqlserver.Size = new System.Drawing.Size(152, 250);
			this.sqlserver.TabIndex = 2;
			this.sqlserver.TabStop = false;
			this.sqlserver.Text = "SQL Server";
			// 
			// messages
			// 
			this.messages.AutoSize = true;
			this.messages.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.messages.Location = new System.Drawing.Point(8, 224);
			this.messages.Name = "messages";
			this.messages.Size = new System.Drawing.Size(74, 20);
			this.messages.TabIndex = 10;
			this.messages.Text = "messages";
			this.messages.UseVisualStyleBackColor = true;
			// 
			// extendedProperties
			// 
			this.extendedProperties.AutoSize = true;
			this.extendedProperties.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.extendedProperties.Location = new System.Drawing.Point(8, 204);
			this.extendedProperties.Name = "extendedProperties";
			this.extendedProperties.Size = new System.Drawing.Size(130, 20);
			this.extendedProperties.TabIndex = 9;
			this.extendedProperties.Text = "extended properties";
			this.extendedProperties.UseVisualStyleBackColor = true;
			// 
			// fulltext
			// 
			this.fulltext.AutoSize = true;
			this.fulltext.Checked = true;
			this.fulltext.CheckState = System.Windows.Forms.CheckState.Checked;
			this.fulltext.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.fulltext.Location = new System.Drawing.Point(8, 184);
			this.fulltext.Name = "fulltext";
			this.fulltext.Size = new System.Drawing.Size(66, 20);
			this.fulltext.TabIndex = 8;
			this.fulltext.Text = "full text";
			this.fulltext.UseVisualStyleBackColor = true;
			// 
			// statistics
			// 
			this.statistics.AutoSize = true;
			this.statistics.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.statistics.Location = new System.Drawing.Point(8, 164);
			this.statistics.Name = "statistics";
			this.statistics.Size = new System.Drawing.Size(75, 20);
			this.statistics.TabIndex = 7;
			this.statistics.Text = "statistics";
			this.statistics.UseVisualStyleBackColor = true;
			// 
			// partitions
			// 
			this.partitions.AutoSize = true;
			this.partitions.Checked = true;
			this.partitions.CheckState = System.Windows.Forms.CheckState.Checked;
			this.partitions.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.partitions.Location = new System.Drawing.Point(8, 204);
			this.partitions.Name = "partitions";
			this.partitions.Size = new System.Drawing.Size(77, 20);
			this.partitions.TabIndex = 9;
			this.partitions.Text = "partitions";
			this.partitions.UseVisualStyleBackColor = true;
			// 
			// other
			// 
			this.other.Controls.Add(this.reports);
			this.other.Controls.Add(this.packages);
			this.other.Controls.Add(this.materializedViews);
			this.other.Controls.Add(this.sequences);
			this.other.Controls.Add(this.domains);
			this.other.Font = new System.Drawing.Font("Trebuchet MS", 10F);
			this.other.ForeColor = System.Drawing.SystemColors.MenuText;
			this.other.Location = new System.Drawing.Point(344, 297);
			this.other.Name = "other";
			this.other.Size = new System.Drawing.Size(152, 128);
			this.other.TabIndex = 5;
			this.other.TabStop = false;
			this.other.Text = "Other";
			// 
			// reports
			// 
			this.reports.AutoSize = true;
			this.reports.Checked = true;
			this.reports.CheckState = System.Windows.Forms.CheckState.Checked;
			this.reports.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.reports.Location = new System.Drawing.Point(8, 104);
			this.reports.Name = "reports";
			this.reports.Size = new System.Drawing.Size(65, 20);
			this.reports.TabIndex = 4;
			this.reports.Text = "reports";
			this.reports.UseVisualStyleBackColor = true;
			// 
			// security
			// 
			this.security.Controls.Add(this.policies);
			this.security.Controls.Add(this.users);
			this.security.Controls.Add(this.logins);
			this.security.Controls.Add(this.roles);
			this.security.Controls.Add(this.permissions);
			this.security.Controls.Add(this.schemas);
			this.security.Font = new System.Drawing.Font("Trebuchet MS", 10F);
			this.security.ForeColor = System.Drawing.SystemColors.MenuText;
			this.security.Location = new System.Drawing.Point(16, 295);
			this.security.Name = "security";
			this.security.Size = new System.Drawing.Size(152, 152);
			this.security.TabIndex = 3;
			this.security.TabStop = false;
			this.security.Text = "Security";
			// 
			// policies
			// 
			this.policies.AutoSize = true;
			this.policies.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.policies.Location = new System.Drawing.Point(8, 124);
			this.policies.Name = "policies";
			this.policies.Size = new System.Drawing.Size(64, 20);
			this.policies.TabIndex = 5;
			this.policies.Text = "policies";
			this.policies.UseVisualStyleBackColor = true;
			// 
			// general
			// 
			this.general.Controls.Add(this.schemaDependency);
			this.general.Controls.Add(this.wmi);
			this.general.Controls.Add(this.usage);
			this.general.Controls.Add(this.hiddenObjects);
			this.general.Controls.Add(this.parseDdl);
			this.general.Controls.Add(this.objectProperties);
			this.general.Controls.Add(this.paramOverview);
			this.general.Controls.Add(this.columnOverview);
			this.general.Controls.Add(this.crossServerDependency);
			this.general.Controls.Add(this.crossDatabaseDependency);
			this.general.Controls.Add(this.createdModified);
			this.general.Controls.Add(this.objectSizes);
			this.general.Controls.Add(this.columnDependencies);
			this.general.Controls.Add(this.ddl);
			this.general.Controls.Add(this.systemObjects);
			this.general.Controls.Add(this.tableUsage);
			this.general.Controls.Add(this.partitions);
			this.general.Controls.Add(this.dependencies);
			this.general.Controls.Add(this.procedures);
			this.general.Controls.Add(this.tables);
			this.general.Controls.Add(this.views);
			this.general.Controls.Add(this.functions);
			this.general.Controls.Add(this.types);
			this.general.Controls.Add(this.constraints);
			this.general.Controls.Add(this.defaults);
			this.general.Controls.Add(this.columnDetails);
			this.general.Controls.Add(this.rules);
			this.general.Controls.Add(this.indexes);
			this.general.Controls.Add(this.synonyms);
			this.general.Controls.Add(this.foreignKeys);
			this.general.Controls.Add(this.databaseProperties);
			this.general.Controls.Add(this.triggers);
			this.general.Controls.Add(this.serverProperties);
			this.general.Font = new System.Drawing.Font("Trebuchet MS", 10F);
			this.general.ForeColor = System.Drawing.SystemColors.MenuText;
			this.general.Location = new System.Drawing.Point(16, 40);
			this.general.Name = "general";
			this.general.Size = new System.Drawing.Size(480, 250);
			this.general.TabIndex = 1;
			this.general.TabStop = false;
			this.general.Text = "General";
			// 
			// schemaDependency
			// 
			this.schemaDependency.AutoSize = true;
			this.schemaDependency.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.schemaDependency.Location = new System.Drawing.Point(304, 84);
			this.schemaDependency.Name = "schemaDependency";
			this.schemaDependency.Size = new System.Drawing.Size(135, 20);
			this.schemaDependency.TabIndex = 25;
			this.schemaDependency.Text = "schema dependencies";
			this.schemaDependency.UseVisualStyleBackColor = true;
			// 
			// wmi
			// 
			this.wmi.AutoSize = true;
			this.wmi.Checked = true;
			this.wmi.CheckState = System.Windows.Forms.CheckState.Checked;
			this.wmi.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.wmi.Location = new System.Drawing.Point(172, 185);
			this.wmi.Name = "wmi";
			this.wmi.Size = new System.Drawing.Size(49, 20);
			this.wmi.TabIndex = 19;
			this.wmi.Text = "WMI";
			this.wmi.UseVisualStyleBackColor = true;
			// 
			// usage
			// 
			this.usage.AutoSize = true;
			this.usage.Checked = true;
			this.usage.CheckState = System.Windows.Forms.CheckState.Checked;
			this.usage.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.usage.Location = new System.Drawing.Point(8, 224);
			this.usage.Name = "usage";
			this.usage.Size = new System.Drawing.Size(56, 20);
			this.usage.TabIndex = 10;
			this.usage.Text = "usage";
			this.usage.UseVisualStyleBackColor = true;
			// 
			// hiddenObjects
			// 
			this.hiddenObjects.AutoSize = true;
			this.hiddenObjects.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.hiddenObjects.Location = new System.Drawing.Point(304, 145);
			this.hiddenObjects.Name = "hiddenObjects";
			this.hiddenObjects.Size = new System.Drawing.Size(101, 20);
			this.hiddenObjects.TabIndex = 28;
			this.hiddenObjects.Text = "hidden objects";
			this.hiddenObjects.UseVisualStyleBackColor = true;
			// 
			// parseDdl
			// 
			this.parseDdl.AutoSize = true;
			this.parseDdl.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.parseDdl.Location = new System.Drawing.Point(172, 224);
			this.parseDdl.Name = "parseDdl";
			this.parseDdl.Size = new System.Drawing.Size(78, 20);
			this.parseDdl.TabIndex = 21;
			this.parseDdl.Text = "parse DDL";
			this.parseDdl.UseVisualStyleBackColor = true;
			// 
			// objectProperties
			// 
			this.objectProperties.AutoSize = true;
			this.objectProperties.Checked = true;
			this.objectProperties.CheckState = System.Windows.Forms.CheckState.Checked;
			this.objectProperties.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.objectProperties.Location = new System.Drawing.Point(304, 225);
			this.objectProperties.Name = "objectProperties";
			this.objectProperties.Size = new System.Drawing.Size(116, 20);
			this.objectProperties.TabIndex = 32;
			this.objectProperties.Text = "object properties";
			this.objectProperties.UseVisualStyleBackColor = true;
			// 
			// paramOverview
			// 
			this.paramOverview.AutoSize = true;
			this.paramOverview.Checked = true;
			this.paramOverview.CheckState = System.Windows.Forms.CheckState.Checked;
			this.paramOverview.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.paramOverview.Location = new System.Drawing.Point(304, 205);
			this.paramOverview.Name = "paramOverview";
			this.paramOverview.Size = new System.Drawing.Size(129, 20);
			this.paramOverview.TabIndex = 31;
			this.paramOverview.Text = "parameter overview";
			this.paramOverview.UseVisualStyleBackColor = true;
			// 
			// columnOverview
			// 
			this.columnOverview.AutoSize = true;
			this.columnOverview.Checked = true;
			this.columnOverview.CheckState = System.Windows.Forms.CheckState.Checked;
			this.columnOverview.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.columnOverview.Location = new System.Drawing.Point(304, 185);
			this.columnOverview.Name = "columnOverview";
			this.columnOverview.Size = new System.Drawing.Size(110, 20);
			this.columnOverview.TabIndex = 30;
			this.columnOverview.Text = "column overview";
			this.columnOverview.UseVisualStyleBackColor = true;
			// 
			// crossServerDependency
			// 
			this.crossServerDependency.AutoSize = true;
			this.crossServerDependency.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.crossServerDependency.Location = new System.Drawing.Point(304, 64);
			this.crossServerDependency.Name = "crossServerDependency";
			this.crossServerDependency.Size = new System.Drawing.Size(161, 20);
			this.crossServerDependency.TabIndex = 24;
			this.crossServerDependency.Text = "cross server dependencies";
			this.crossServerDependency.UseVisualStyleBackColor = true;
			// 
			// crossDatabaseDependency
			// 
			this.crossDatabaseDependency.AutoSize = true;
			this.crossDatabaseDependency.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.crossDatabaseDependency.Location = new System.Drawing.Point(304, 44);
			this.crossDatabaseDependency.Name = "crossDatabaseDependency";
			this.crossDatabaseDependency.Size = new System.Drawing.Size(174, 20);
			this.crossDatabaseDependency.TabIndex = 23;
			this.crossDatabaseDependency.Text = "cross database dependencies";
			this.crossDatabaseDependency.UseVisualStyleBackColor = true;
			// 
			// createdModified
			// 
			this.createdModified.AutoSize = true;
			this.createdModified.Checked = true;
			this.createdModified.CheckState = System.Windows.Forms.CheckState.Checked;
			this.createdModified.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.createdModified.Location = new System.Drawing.Point(156, 44);
			this.createdModified.Name = "createdModified";
			this.createdModified.Size = new System.Drawing.Size(115, 20);
			this.createdModified.TabIndex = 12;
			this.createdModified.Text = "created/modified";
			this.createdModified.UseVisualStyleBackColor = true;
			// 
			// objectSizes
			// 
			this.objectSizes.AutoSize = true;
			this.objectSizes.Checked = true;
			this.objectSizes.CheckState = System.Windows.Forms.CheckState.Checked;
			this.objectSizes.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.objectSizes.Location = new System.Drawing.Point(304, 165);
			this.objectSizes.Name = "objectSizes";
			this.objectSizes.Size = new System.Drawing.Size(88, 20);
			this.objectSizes.TabIndex = 29;
			this.objectSizes.Text = "object sizes";
			this.objectSizes.UseVisualStyleBackColor = true;
			// 
			// columnDependencies
			// 
			this.columnDependencies.AutoSize = true;
			this.columnDependencies.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.columnDependencies.Location = new System.Drawing.Point(304, 24);
			this.columnDependencies.Name = "columnDependencies";
			this.columnDependencies.Size = new System.Drawing.Size(132, 20);
			this.columnDependencies.TabIndex = 22;
			this.columnDependencies.Text = "column dependencies";
			this.columnDependencies.UseVisualStyleBackColor = true;
			// 
			// ddl
			// 
			this.ddl.AutoSize = true;
			this.ddl.Checked = true;
			this.ddl.CheckState = System.Windows.Forms.CheckState.Checked;
			this.ddl.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.ddl.Location = new System.Drawing.Point(304, 105);
			this.ddl.Name = "ddl";
			this.ddl.Size = new System.Drawing.Size(47, 20);
			this.ddl.TabIndex = 26;
			this.ddl.Text = "DDL";
			this.ddl.UseVisualStyleBackColor = true;
			// 
			// systemObjects
			// 
			this.systemObjects.AutoSize = true;
			this.systemObjects.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.systemObjects.Location = new System.Drawing.Point(304, 125);
			this.systemObjects.Name = "systemObjects";
			this.systemObjects.Size = new System.Drawing.Size(103, 20);
			this.systemObjects.TabIndex = 27;
			this.systemObjects.Text = "system objects";
			this.systemObjects.UseVisualStyleBackColor = true;
			// 
			// tableUsage
			// 
			this.tableUsage.AutoSize = true;
			this.tableUsage.Checked = true;
			this.tableUsage.CheckState = System.Windows.Forms.CheckState.Checked;
			this.tableUsage.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.tableUsage.Location = new System.Drawing.Point(156, 124);
			this.tableUsage.Name = "tableUsage";
			this.tableUsage.Size = new System.Drawing.Size(84, 20);
			this.tableUsage.TabIndex = 16;
			this.tableUsage.Text = "table usage";
			this.tableUsage.UseVisualStyleBackColor = true;
			// 
			// dependencies
			// 
			this.dependencies.AutoSize = true;
			this.dependencies.Checked = true;
			this.dependencies.CheckState = System.Windows.Forms.CheckState.Checked;
			this.dependencies.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.dependencies.Location = new System.Drawing.Point(156, 204);
			this.dependencies.Name = "dependencies";
			this.dependencies.Size = new System.Drawing.Size(95, 20);
			this.dependencies.TabIndex = 20;
			this.dependencies.Text = "dependencies";
			this.dependencies.UseVisualStyleBackColor = true;
			this.dependencies.CheckedChanged += new System.EventHandler(this.dependencies_CheckedChanged);
			// 
			// uncheckAll
			// 
			this.uncheckAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.uncheckAll.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.uncheckAll.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.uncheckAll.Location = new System.Drawing.Point(554, 477);
			this.uncheckAll.Name = "uncheckAll";
			this.uncheckAll.Size = new System.Drawing.Size(84, 23);
			this.uncheckAll.TabIndex = 7;
			this.uncheckAll.Text = "uncheck all";
			this.uncheckAll.UseVisualStyleBackColor = true;
			this.uncheckAll.Click += new System.EventHandler(this.uncheckAll_Click);
			// 
			// checkAll
			// 
			this.checkAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.checkAll.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.checkAll.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.checkAll.Location = new System.Drawing.Point(466, 477);
			this.checkAll.Name = "checkAll";
			this.checkAll.Size = new System.Drawing.Size(83, 23);
			this.checkAll.TabIndex = 6;
			this.checkAll.Text = "check all";
			this.checkAll.UseVisualStyleBackColor = true;
			this.checkAll.Click += new System.EventHandler(this.checkAll_Click);
			// 
			// startExcluded
			// 
			this.startExcluded.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.startExcluded.AutoSize = true;
			this.startExcluded.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.startExcluded.Location = new System.Drawing.Point(642, 451);
			this.startExcluded.Name = "startExcluded";
			this.startExcluded.Size = new System.Drawing.Size(114, 20);
			this.startExcluded.TabIndex = 11;
			this.startExcluded.Text = "start as excluded";
			this.startExcluded.UseVisualStyleBackColor = true;
			// 
			// ObjectsControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.startExcluded);
			this.Controls.Add(this.checkAll);
			this.Controls.Add(this.uncheckAll);
			this.Controls.Add(this.general);
			this.Controls.Add(this.security);
			this.Controls.Add(this.other);
			this.Controls.Add(this.sqlserver);
			this.Controls.Add(this.analysisServer);
			this.Controls.Add(this.excludeObjects);
			this.Controls.Add(this.label1);
			this.Name = "ObjectsControl";
			this.Size = new System.Drawing.Size(783, 510);
			this.analysisServer.ResumeLayout(false);
			this.analysisServer.PerformLayout();
			this.sqlserver.ResumeLayout(false);
			this.sqlserver.PerformLayout();
			this.other.ResumeLayout(false);
			this.other.PerformLayout();
			this.security.ResumeLayout(false);
			this.security.PerformLayout();
			this.general.ResumeLayout(false);
			this.general.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

	}
}
