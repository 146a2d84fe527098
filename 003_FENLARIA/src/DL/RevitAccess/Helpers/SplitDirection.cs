/*
 * Enumerates the two plan axes, X and Y, as split directions.
 */
using Autodesk.Revit.DB;

namespace FENLARIA.DL.RevitAccess.Helpers;

public enum SplitDirection { X, Y}
