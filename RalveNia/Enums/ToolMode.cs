namespace RalveNia.Enums
{
    public enum ToolMode
    {
        /// <summary>
        /// The tool mode has not been initialized
        /// </summary>
        Invalid = 0,

        /// <summary>
        /// The user is setting up the scan system
        /// </summary>
        ScanSystem = 1,

        /// <summary>
        /// The user is making alignment corrections
        /// </summary>
        Alignment = 2,

        /// <summary>
        /// The user is positioning the window
        /// </summary>
        Window = 3,

        /// <summary>
        /// The user is defining an area to eliminate
        /// </summary>
        Mask = 4,

        /// <summary>
        /// The user is previewing the scan system
        /// </summary>
        Preview = 5
    }
}
