namespace Cylerio.ASE.DataModel.Alerts
{
    /// <summary>
    /// The programs a site or group belongs to
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum ProgramType
    {
        /// <summary>
        /// Members take the values 0 to 3 by position, so inserting one shifts the values of those
        /// after it.
        /// </summary>
        All,
        AS,
        MS,
        MS_AS
    }
}
