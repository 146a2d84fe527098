/*
 * Runs an action that needs the Revit UIApplication and exposes its completion as a Task.
 */
using Autodesk.Revit.UI;

using System;
using System.Threading.Tasks;

namespace FENLARIA.DL.Helpers
{
    public interface IExternalEventRunner
    {
        Task Run(Action<UIApplication> act);
    }
}
