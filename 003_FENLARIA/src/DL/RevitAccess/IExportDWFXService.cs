/*
 * Exports the views with the given ids in one asynchronous call that yields a string.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;

using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;


using FENLARIA.DL.Models;

namespace FENLARIA.DL.RevitAccess
{
    public interface IExportDWFXService
    {
        Task<string> Export(List<string> viewIds);
    }
}
