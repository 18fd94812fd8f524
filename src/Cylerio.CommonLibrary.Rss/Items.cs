/*
 * Serializable value type that holds one RSS item's date, title, description and link as public
 * fields.
 */
using System;
using System.Runtime.InteropServices;

namespace Cylerio.CommonLibrary.Rss
{
    [ComVisible(false)]
    [Serializable]
    public struct Items
    {
        public DateTime Date;
        public string Title;
        public string Description;
        public string Link;
    }
}
