namespace Syrenor.SqlSpec
{
	partial class OptionalSettings1
	{
		private System.Windows.Forms.GroupBox generalGroupBox;
		private System.Windows.Forms.CheckBox generateXmlOnly;
		private System.Windows.Forms.CheckBox drawVmlDiagrams;
		private Syrenor.SqlSpec.PositiveNumberBox sampleRowsTable;
		private System.Windows.Forms.Label labelSampleRowsTable;
		private System.Windows.Forms.CheckBox drawPieCharts;
		private System.Windows.Forms.CheckBox parseXmlComments;
		private System.Windows.Forms.TextBox chmName;
		private System.Windows.Forms.Label labelChmName;
		private Syrenor.SqlSpec.PositiveNumberBox iconsPerRow;
		private System.Windows.Forms.Label labelIconsPerRow;
		private Syrenor.SqlSpec.PositiveNumberBox labelLength;
		private System.Windows.Forms.Label labelLabelLength;
		private System.Windows.Forms.Button generateBatchFile;
		private Syrenor.SqlSpec.PositiveNumberBox maxCharsInSampleCell;
		private System.Windows.Forms.Label labelMaxCharsInSampleCell;
		private System.Windows.Forms.ComboBox charset;
		private System.Windows.Forms.Label labelCharset;
		private Syrenor.SqlSpec.PositiveNumberBox whatsNew;
		private System.Windows.Forms.Label whatsNewLabel;
		private System.Windows.Forms.CheckBox colorize;
		private Syrenor.SqlSpec.PositiveNumberBox timeout;
		private System.Windows.Forms.Label labelTimeout;
		private System.Windows.Forms.CheckBox viewChmOnCompletion;
		private System.Windows.Forms.CheckBox commentsFirst;
		private System.Windows.Forms.CheckBox hideServerNames;
		private System.Windows.Forms.CheckBox preserveTags;
		private System.Windows.Forms.CheckBox tabularDependencies;
		private System.Windows.Forms.TextBox encryptionKey;
		private System.Windows.Forms.Label labelEncryptionKey;
		private System.Windows.Forms.CheckBox preserveFormattingOnExtendedProps;
		private System.Windows.Forms.CheckBox drawSvgDiagrams;
		private System.Windows.Forms.CheckBox shortNames;
		private Syrenor.SqlSpec.PositiveNumberBox threads;
		private System.Windows.Forms.Label labelThreads;
		private Syrenor.SqlSpec.PositiveNumberBox spacesPerTab;
		private System.Windows.Forms.Label labelSpacesPerTab;
		private Syrenor.SqlSpec.PositiveNumberBox iconFontSize;
		private System.Windows.Forms.Label labelIconFontSize;
		private Syrenor.SqlSpec.PositiveNumberBox sampleRowsView;
		private System.Windows.Forms.Label labelSampleRowsView;
		private System.Windows.Forms.Label labelSampleSortOrder;
		private System.Windows.Forms.ComboBox sampleSortOrder;
        private System.Windows.Forms.CheckBox useGraphViz;
        private System.Windows.Forms.CheckBox graphAllObjects;
	}
}
