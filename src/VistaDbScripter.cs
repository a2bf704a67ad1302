/*
 * Produces a SQL script for a VistaDB database file by loading an engine assembly and a builder
 * assembly from the executing assembly's directory and driving both entirely through reflection.
 * Script chooses which assemblies and reader class to use from the version flag, and
 * ReflectLikeCrazy does the actual opening, reading and scripting.
 */
using System;
using System.Reflection;

namespace Syrenor.SqlSpec
{
	static class VistaDbScripter
	{
		public static string Script(string file, bool isVista40)
		{
			if (isVista40)
			{
				return ReflectLikeCrazy("DataBuilder.exe", "VistaDB.4.dll", "VistaDBReader.VistaDB4Reader", file);
			}

			// Any exception from the first attempt, whether a missing assembly file or a failure
			// inside a reflected call, sends control to a retry with the other builder assembly.
			try
			{
				return ReflectLikeCrazy("DataBuilderV3.exe", "VistaDB.NET20.dll", "VistaDBReader.VistaDB30Reader", file);
			}
			catch
			{
				return ReflectLikeCrazy("DataBuilder.exe", "VistaDB.NET20.dll", "VistaDBReader.VistaDB30Reader", file);
			}
		}

        private static string ReflectLikeCrazy(string dataBuilderAssemblyName, string engineAssemblyName, string readerClassName, string file)
		{
            // Both paths resolve beside the executing assembly, not the current working directory.
            Assembly dataBuilder = Assembly.LoadFrom(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), dataBuilderAssemblyName));
            Assembly engine = Assembly.LoadFrom(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), engineAssemblyName));
			Type type;

			type = engine.GetType("VistaDB.DDA.VistaDBEngine");
			Type openModeType = engine.GetType("VistaDB.VistaDBDatabaseOpenMode");
			Type assemblyType = engine.GetType("VistaDB.DDA.IVistaDBDDA");
			// If any of the three engine types is not found, the method skips all work and returns
			// an empty string rather than throwing.
			if (type != null && openModeType != null && assemblyType != null)
			{
				// get the OpenDDA object
				object connections = type.InvokeMember("Connections", BindingFlags.GetField | BindingFlags.Static | BindingFlags.Public, null, null, null);
				MethodInfo miOpen = connections.GetType().GetMethod("OpenDDA", new Type[] { });
				object ddaObject = miOpen.Invoke(connections, null);

				object sharedReadOnly = openModeType.InvokeMember("SharedReadOnly", BindingFlags.GetField | BindingFlags.Static | BindingFlags.Public, null, null, null);

				MethodInfo assemblyOpenMethod = assemblyType.GetMethod("OpenDatabase");
				// The database is opened in the engine's SharedReadOnly mode, and the result is
				// handed to the reader's constructor below.
				object dataAssemblyVistaObj = assemblyOpenMethod.Invoke(ddaObject, new object[] { file, sharedReadOnly, null });

				// now get the new DataAssembly
				object dataAssembly = dataBuilder.CreateInstance(readerClassName, false, BindingFlags.CreateInstance, null, new object[] { dataAssemblyVistaObj }, null, null);
				MethodInfo getDatabaseStructure = dataAssembly.GetType().GetMethod("GetDatabaseStructure");
				object structure = getDatabaseStructure.Invoke(dataAssembly, null);

				MethodInfo getScriptMethod = structure.GetType().GetMethod("GenerateSQLScript");
				object fullScript = getScriptMethod.Invoke(structure, new object[] { file, null, dataAssembly, false });
                return fullScript.ToString();

			}

			return string.Empty;
		}
	}
}
