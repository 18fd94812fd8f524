/*
 * Pairs an image number with its source text; ReplaceKeywords puts Source where a template's
 * ##imageN## names this Id.
 */
using System.Runtime.InteropServices;

namespace Cylerio.ASE.DataModel.Alerts
{
    [ComVisible(false)]
    public class AlertImage
    {
        public int Id { get; private set; }

        public string Source { get; set; }

        public AlertImage(int id, string source)
        {
            Id = id;
            Source = source;
        }
    }
}
