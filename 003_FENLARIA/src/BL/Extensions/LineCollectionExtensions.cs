using System.Windows;
using FENLARIA.BL.Models;
using FENLARIA.Exceptions;

namespace FENLARIA.BL.Extensions
{
  public static class LineCollectionExtensions
  {
    /// <summary>
    /// כל קו חייב להיות מחובר גם בנקודת התחלה וגם בנקודת סוף
    /// </summary>
    /// <param name="lines">כל הגבולות של שטח</param>
    /// <param name="unclosedPoints">הנקודות שבהם קווים לא מובילים לקו אחר</param>
    public static bool IsClosedRegion(this List<BaseAreaBoundaryLine> lines, out List<BasePoint> unclosedPoints)
    {
      // Set before the early return, so callers get an empty list, not null, when there are fewer
      // than three lines.
      unclosedPoints = new List<BasePoint>();

      // בדיקות תקינות ראשונוניות
      if (lines == null || lines.Count < 3) return false;

      foreach (var l1 in lines)
      {
        // קיימים קווים שהסוף של הקודם מתחבר על ההתחלה של הבא ולהיפך
        bool startIsConnected = lines.Where(x => x.Id != l1.Id).Any(l => l1.StartPoint.IsOnLine(l));
        bool endIsConnected = lines.Where(x => x.Id != l1.Id).Any(l => l1.EndPoint.IsOnLine(l));

        if (!startIsConnected)
          unclosedPoints.Add(l1.StartPoint);

        if (!endIsConnected)
          unclosedPoints.Add(l1.EndPoint);
      }

      if (unclosedPoints.Count > 0)
        return false;

      return true;
    }

    /// <summary>
    /// כל קו חייב להיות מחובר גם בנקודת התחלה וגם בנקודת סוף
    /// </summary>
    /// <param name="lines">כל הגבולות של שטח</param>
    /// <param name="unclosedPoints">הנקודות שבהם קווים לא מובילים לקו אחר</param>
    public static bool IsClosedRegion(this List<BaseAreaBoundaryLine> lines, List<BaseAreaBoundaryLine>? lines2, out List<BasePoint> unclosedPoints)
    {
      unclosedPoints = new List<BasePoint>();

      // בדיקות תקינות ראשונוניות
      if (IsClosedRegion(lines, out _))
      {
        return true;
      }

      if (lines == null || lines.Count < 3)
      {
        return false;
      }

      // Lazy sequence, enumerated again for every Any call below. The cost grows with the square
      // of the line count.
      IEnumerable<BaseAreaBoundaryLine> allLines = lines.Concat(lines2 ?? Enumerable.Empty<BaseAreaBoundaryLine>());
      unclosedPoints = new List<BasePoint>(lines.Count * 2);

      foreach (var current in lines)
      {
        // מסננים כל השורות שאינן הנוכחיות
        var otherLines = allLines.Where(l => l.Id != current.Id);

        bool startConnected = otherLines.Any(n => current.StartPoint.IsOnLine(n));
        bool endConnected = otherLines.Any(n => current.EndPoint.IsOnLine(n));

        if (!startConnected) unclosedPoints.Add(current.StartPoint);
        if (!endConnected) unclosedPoints.Add(current.EndPoint);
      }

      return unclosedPoints.Count == 0;
    }


    
    /// <summary>
    /// האם יש חפיפות של גבולות שטח?
    /// </summary>
    public static bool IsExistDuplicate(this List<BaseAreaBoundaryLine> lines, out List<BaseAreaBoundaryLine> duplicatedLines)
    {
      duplicatedLines = new List<BaseAreaBoundaryLine>();


      foreach (var l in lines)
      {
        // Both ends of x lying on l marks x as overlapping. Identical lines are added from both
        // sides, so the list can repeat lines.
        var findDups = lines.Where(x => x.Id != l.Id)
                            .Where(x => x.EndPoint.IsOnLine(l) && x.StartPoint.IsOnLine(l))
                            .ToList();

        if (findDups.Count > 0)
          duplicatedLines.AddRange(findDups);
      }

      if (duplicatedLines.Count > 0)
        return true;



      return false;

    }


  }
}
