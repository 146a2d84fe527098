namespace FENLARIA.PL.Helpers;

/// <summary>
/// ממשק לניהול מצב הרחבה של קבוצות ב-DataGrid
/// </summary>
public interface IGroupExpansionStateProvider
{
    /// <summary>
    /// קבלת מצב הרחבה של קבוצה
    /// </summary>
    /// <param name="groupingKey">מזהה קבוצת הקיבוץ</param>
    /// <param name="groupName">שם הקבוצה</param>
    /// <returns>האם הקבוצה מורחבת</returns>
    bool GetGroupExpanded(string groupingKey, object groupName);

    /// <summary>
    /// שמירת מצב הרחבה של קבוצה
    /// </summary>
    /// <param name="groupingKey">מזהה קבוצת הקיבוץ</param>
    /// <param name="groupName">שם הקבוצה</param>
    /// <param name="isExpanded">האם הקבוצה מורחבת</param>
    void SetGroupExpanded(string groupingKey, object groupName, bool isExpanded);
}
