/*
 * Creates and owns a fixed set of seven chest billboards resolved from the Ninject kernel.
 * Configure destroys any existing billboards before creating new ones, so it can be run again. The
 * getters index the list directly and throw until Configure has filled it.
 */
namespace QuaneRel.Chests
{
    using System.Collections.Generic;
    using Ninject;

    public class ChestBillboardManager
    {
        private readonly IKernel _kernel;
        private const int NUMBER_OF_BILLBOARDS = 7;
        private List<ChestBillboard> _billboards = new List<ChestBillboard>();

        public ChestBillboardManager(IKernel kernel)
        {
            this._kernel = kernel;
        }

        public void Configure()
        {
            this.ClearData();
            for (var i = 0; i < NUMBER_OF_BILLBOARDS; i++)
            {
                var newBillboard = this._kernel.Get<ChestBillboard>();
                this._billboards.Add(newBillboard);
            }
        }

        public ChestBillboard GetChestBillboard(int slotId)
        {
            return this._billboards[slotId];
        }

        public ChestBillboard GetAnouncementBillboard()
        {
            // The last billboard, index 6, also serves as the announcement billboard, so it is the
            // same object as slot 6.
            return this._billboards[this._billboards.Count - 1];
        }

        public void ClearData()
        {
            foreach (var billboard in this._billboards)
            {
                billboard.Obj.Destroy();
            }

            this._billboards.Clear();
        }
    }
}
