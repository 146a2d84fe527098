/*
 * Splits an area that contains an island in two steps, both run through the external event runner.
 * ComputePreviewAsync asks AreaHelper for split parameters from two areas, and SplitAsync applies
 * a parameter set to the document inside one transaction. The parameters returned by the first
 * step are the input to the second.
 */
using Autodesk.Revit.DB;
using FENLARIA.DL.RevitAccess.Helpers;

namespace FENLARIA.DL.RevitAccess
{
    public sealed class RevitAreaSplitService : IRevitAreaSplitService
    {
        private readonly IRevitDataProvider _revitDataProvider;
        private readonly IRevitElementRepository _elementRepository;

        /// <inheritdoc/>
        public RevitAreaSplitService(IRevitDataProvider revitDataProvider, IRevitElementRepository elementRepository)
        {
            _revitDataProvider = revitDataProvider;
            _elementRepository = elementRepository;
        }

        /// <inheritdoc/>
        public async Task<AeaIslandSplitParameters> ComputePreviewAsync(
            IReadOnlyList<Area> areas,
            SplitDirection direction,
            double angleRad)
        {
            // The helper always receives exactly two areas; a null list or any other count fails
            // before any Revit call.
            if (areas == null || areas.Count != 2)
                throw new ArgumentException(
                    "Exactly two areas must be provided.",
                    nameof(areas));

            AeaIslandSplitParameters? result = null;

            // result is set inside the event callback and read only after the await. If it is
            // still null, an InvalidOperationException is thrown.
            await _revitDataProvider.ExternalEventRunner.Run((uiapp) =>
            {
                result = AreaHelper.GetAreaSplitParameters(areas.ToList(), direction, angleRad);
            });

            return result ?? throw new InvalidOperationException("AreaHelper returned null");
        }

        /// <inheritdoc/>
        public async Task SplitAsync(AeaIslandSplitParameters p)
        {
            if (p is null) throw new ArgumentNullException(nameof(p));

            await _revitDataProvider.ExternalEventRunner.Run((uiapp) =>
            {
                using (var trans = new Transaction(
                           _revitDataProvider.ActiveDocument,
                           "Split Area with Island"))
                {
                    trans.Start();

                    // The arguments pass LineMax before LineMin, in that order.
                    _elementRepository.SplitAreaWithIsland(
                        p.OuterArea,
                        p.AreaPointMin,
                        p.AreaPointMax,
                        p.LineMax,
                        p.LineMin);

                    // A commit that ends in any status other than Committed is thrown as an
                    // exception from within the event.
                    if (trans.Commit() != TransactionStatus.Committed)
                        throw new InvalidOperationException("Split transaction failed");
                }
            });
        }
    }
}
