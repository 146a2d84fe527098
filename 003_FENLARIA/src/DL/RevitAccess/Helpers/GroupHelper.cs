using Autodesk.Revit.DB;

namespace FENLARIA.DL.RevitAccess.Helpers;

/// <summary>
/// Вспомогательный класс для работы с группами Revit
/// </summary>
public static class GroupHelper
{
    #region Методы для работы с группами
    
    /// <summary>
    /// Проверяет, является ли элемент группой
    /// </summary>
    public static bool IsGroup(Element element)
    {
        return element is Autodesk.Revit.DB.Group;
    }
    
    /// <summary>
    /// Проверяет, является ли элемент частью группы
    /// </summary>
    public static bool IsGrouped(Element element)
    {
        if (element == null)
            return false;
            
        var groupId = element.GroupId;
        return groupId != null && groupId != ElementId.InvalidElementId;
    }
    
    /// <summary>
    /// Получает все дочерние элементы группы рекурсивно (включая вложенные группы)
    /// </summary>
    public static IList<ElementId> GetAllMembersRecursive(Document doc, Autodesk.Revit.DB.Group rootGroup)
    {
        if (doc == null) throw new ArgumentNullException(nameof(doc));
        if (rootGroup == null) throw new ArgumentNullException(nameof(rootGroup));

        var result = new List<ElementId>();
        // visited stops a group from being expanded twice, which also ends reference cycles;
        // toExpand is passed on as resultBag and only keeps an id from entering result twice.
        var visited = new HashSet<ElementId>(ElementIdComparer.Instance);
        var toExpand = new HashSet<ElementId>(ElementIdComparer.Instance);

        // Корневая группа не добавляется в результат — только её члены
        CollectMembersRecursive(doc, rootGroup.Id, result, visited, toExpand);
        // Nested group ids are in result themselves, followed by their members: root {A, G1} with
        // G1 {B} gives [A, G1, B].
        return result;
    }
    
    /// <summary>
    /// Получает все экземпляры группы определенного типа
    /// </summary>
    public static IList<Autodesk.Revit.DB.Group> GetGroupInstances(Document doc, GroupType groupType)
    {
        if (doc == null) throw new ArgumentNullException(nameof(doc));
        if (groupType == null) throw new ArgumentNullException(nameof(groupType));
        
        // Matches by type id, so every placed instance of the type in the whole document is
        // returned; groups without a type are skipped.
        return new FilteredElementCollector(doc)
            .OfClass(typeof(Autodesk.Revit.DB.Group))
            .Cast<Autodesk.Revit.DB.Group>()
            .Where(g => g.GroupType != null && g.GroupType.Id == groupType.Id)
            .ToList();
    }
    
    /// <summary>
    /// Проверяет, содержит ли группа вложенные группы
    /// </summary>
    public static bool HasNestedGroups(Document doc, Autodesk.Revit.DB.Group group)
    {
        if (doc == null) throw new ArgumentNullException(nameof(doc));
        if (group == null) throw new ArgumentNullException(nameof(group));

        var visitedGroups = new HashSet<ElementId>(ElementIdComparer.Instance);
        var groupsQueue = new Queue<ElementId>();
        groupsQueue.Enqueue(group.Id);

        while (groupsQueue.Count > 0)
        {
            var currentGroupId = groupsQueue.Dequeue();
            if (!visitedGroups.Add(currentGroupId)) continue;

            if (doc.GetElement(currentGroupId) is not Autodesk.Revit.DB.Group currentGroup)
                continue;

            // Returns true as soon as any direct member is a group; a member list that cannot be
            // read counts as empty.
            foreach (var memberId in SafeGetMemberIds(currentGroup))
            {
                var member = doc.GetElement(memberId);
                if (member is Autodesk.Revit.DB.Group)
                    return true;
            }
        }

        return false;
    }
    #endregion
    
    #region Internal helpers

    /// <summary>
    /// Рекурсивный сбор MemberIds со всех групп-членов.
    /// Ключевые детали:
    /// 1. Дубликаты — HashSet visited — игнорируются, рекурсия НЕ повторяется
    /// 2. Null/invalid — пропускаются
    /// 3. Уже найденные MemberIds в result — не дублируются
    /// 4. Глубина не ограничена
    /// </summary>
    private static void CollectMembersRecursive(
        Document doc,
        ElementId groupId,
        List<ElementId> result,
        HashSet<ElementId> visitedGroups,
        HashSet<ElementId> resultBag)
    {
        if (groupId == null || groupId == ElementId.InvalidElementId) return;

        // Не разворачиваем ту же группу дважды — спасает от дубликатов в MemberIds
        // и зацикливания
        if (!visitedGroups.Add(groupId)) return;

        if (doc.GetElement(groupId) is not Autodesk.Revit.DB.Group group)
            return;

        // Members are read once and used by both loops, so all direct members reach result before
        // any member of a nested group.
        var members = SafeGetMemberIds(group);

        // Собираем непосредственных членов
        foreach (var memberId in members)
        {
            if (memberId == null || memberId == ElementId.InvalidElementId) continue;
            if (resultBag.Add(memberId))
                result.Add(memberId);
        }

        // Разворачиваем вглубь — все вложенные группы
        foreach (var memberId in members)
        {
            if (doc.GetElement(memberId) is not Autodesk.Revit.DB.Group nested)
                continue;
            CollectMembersRecursive(doc, nested.Id, result, visitedGroups, resultBag);
        }
    }

    /// <summary>
    /// Any exception or a null list gives an empty list, so an unreadable group counts as having no
    /// members and the walk carries on.
    /// </summary>
    private static IList<ElementId> SafeGetMemberIds(Autodesk.Revit.DB.Group group)
    {
        try
        {
            return group.GetMemberIds() ?? new List<ElementId>();
        }
        catch
        {
            return new List<ElementId>();
        }
    }

    /// <summary>
    /// Compares ids by Value, so separate ElementId objects for the same element match in the sets;
    /// null hashes to 0.
    /// </summary>
    private sealed class ElementIdComparer : System.Collections.Generic.IEqualityComparer<ElementId>
    {
        public static readonly ElementIdComparer Instance = new();
        public bool Equals(ElementId a, ElementId b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (a is null || b is null) return false;
            return a.Value == b.Value;
        }
        public int GetHashCode(ElementId a) => a is null ? 0 : a.Value.GetHashCode();
    }

    #endregion
}
