/*
 * Sequences view and selection operations through the element repository, awaiting each call in
 * turn so that a later step starts only after the earlier one completes. The two fields are set
 * once in the constructor and form the only state. ShowWarningOnView also reads the application
 * settings to decide whether the warning marks are isolated or only shown. Every method catches
 * any exception and throws a new plain Exception that carries just the original message, so
 * callers never see the original exception type.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FENLARIA.BL.Models;
using FENLARIA.DL.RevitAccess;
using FENLARIA.SL;

namespace FENLARIA.BL.BuisinessServices
{
    public class ViewsManager : IViewsManager
    {
        private readonly IRevitElementRepository _revitElementRepository;
        private readonly IApplicationSettingsService _applicationSettingsService;

        public ViewsManager(
            IRevitElementRepository revitElementRepository,
            IApplicationSettingsService applicationSettingsService)
        {
            _revitElementRepository = revitElementRepository;
            _applicationSettingsService = applicationSettingsService;
        }

        /// <summary>
        /// The view is activated before the element is shown and selected. If any step throws, the
        /// remaining steps are skipped and the error surfaces as a plain Exception.
        /// </summary>
        public async Task ShowElementOnView(string viewId, string elementId)
        {
            try
            {
                await _revitElementRepository.SetActiveView(viewId);
                await _revitElementRepository.ShowElement(elementId);
                await _revitElementRepository.SelectElements(new[] { elementId });
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        public async Task ShowElementsOnView(string viewId, ICollection<string> elementIds)
        {
            try
            {
                await _revitElementRepository.SetActiveView(viewId);
                await _revitElementRepository.ShowElements(elementIds);
                await _revitElementRepository.SelectElements(elementIds);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Circle marks are created for the given points on the view with viewId before that view
        /// is made active. Their ids are then combined with areaBoundaryIds. A null areaBoundaryIds
        /// makes AddRange throw, and that error is rethrown as a plain Exception.
        /// </summary>
        public async Task ShowWarningOnView(string viewId, List<BasePoint> points, List<string> areaBoundaryIds)
        {
            try
            {
                var curveIds = await _revitElementRepository.MultiplyMarkByCircleOnActiveView(points, viewId);

                await _revitElementRepository.SetActiveView(viewId);
                List<string> ids = new List<string>();
                ids.AddRange(curveIds);
                ids.AddRange(areaBoundaryIds);
                // With isolation on, the marks are passed together with the combined list that
                // also holds the boundary ids. With isolation off, only the marks are shown and
                // areaBoundaryIds has no effect.
                if (_applicationSettingsService.ApplicationSettings.IsIsolateWarningMark)
                    await _revitElementRepository.ShowAndIsolateElements(curveIds, ids);
                else
                    await _revitElementRepository.ShowElements(curveIds);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        public async Task SetActiveView(string viewId)
        {
            try
            {
                await _revitElementRepository.SetActiveView(viewId);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        public async Task SelectElements(ICollection<string> ids)
        {
            try
            {
                await _revitElementRepository.SelectElements(ids);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
    }
}
