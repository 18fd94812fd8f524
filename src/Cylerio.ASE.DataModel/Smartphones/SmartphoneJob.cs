/*
 * Extends the generic job for smartphones with a target SmartphoneKind, a message text, and
 * separate lists of the phones that succeeded and those that failed.
 */
namespace Cylerio.ASE.DataModel.Smartphones
{
    #region Using Directives
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using Cylerio.ASE.DataModel.DataObject;

    #endregion

    [ComVisible(false)]
    public class SmartphoneJob : Job<Smartphone>
    {
        private readonly List<Smartphone> _successfulItems = new List<Smartphone>();
        private readonly List<Smartphone> _failedItems = new List<Smartphone>(); 
        
        public SmartphoneJob(int id, IEnumerable<Smartphone> list, int maxNumOfTries, SmartphoneKind kind)
            : base(id, list, maxNumOfTries)
        {
            Kind = kind;
        }

        /// <summary>
        /// Forwards to the base job first, then keeps its own copy of the items so SuccessfulItems
        /// can list them.
        /// </summary>
        public override void AddSuccessfulItems(IList<Smartphone> items)
        {
            base.AddSuccessfulItems(items);
            _successfulItems.AddRange(items);
        }
        
        /// <summary>
        /// Only records the items locally; unlike AddSuccessfulItems, nothing is passed to the base
        /// job.
        /// </summary>
        public void AddFailedItems(IList<Smartphone> items)
        {
            _failedItems.AddRange(items);
        }

        /// <summary>
        /// The constructor does not set Message, so it stays null until a caller assigns it.
        /// </summary>
        public string Message { get; set; }
        public SmartphoneKind Kind { get; set; }
        public List<Smartphone> SuccessfulItems
        {
            get
            {
                return _successfulItems;
            }
        }
        public List<Smartphone> FailedItems
        {
            get
            {
                return _failedItems;
            }
        }
    }
}
