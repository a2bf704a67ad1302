using System;

namespace Syrenor.SqlSpec
{
    /// <summary>
    /// Raised by the documenters, the generator and the editor as they make progress.
    /// </summary>
    public delegate void ProgressEventHandler(object sender, ProgressEventArgs e);

    /// <summary>
    /// Anything that can show a line of progress to the user.
    /// </summary>
    internal interface IShowProgress
    {
        void ShowProgress(string message, bool bold);
        void ShowProgress(string message, bool bold, bool finished);
    }

    internal enum LicenseState
    {
        Invalid,
        Valid,
        RequiresUpgrade,
        BetaExpired,
        Theif
    }

    /// <summary>
    /// How much of each table a diagram shows.
    /// </summary>
    internal enum DiagramStyle
    {
        IconsOnly,
        KeyColumnsOnly,
        AllColumns
    }

    /// <summary>
    /// The type column of the Polyhedra tables catalog.
    /// </summary>
    internal enum TableType
    {
        Data = 0,
        Domain = 2,
        V = 3
    }
}
