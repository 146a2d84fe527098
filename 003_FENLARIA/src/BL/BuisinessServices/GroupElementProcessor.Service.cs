/*
 * Gathers the Revit Area and AreaTag elements reached by a selection of element ids, asking the
 * user through the dialog service what to do when the selection holds groups.
 * ExtractAreasFromSelection sorts the ids into groups, areas and tags, and shows the dialog only
 * when at least one group is present. Directly selected areas and tags are added first, so they
 * are kept under Skip as well. ProcessInPlace reads areas from group members recursively without
 * ungrouping anything, while the ungroup path breaks groups apart breadth-first and collects areas
 * from the released member ids. Results that are not cancelled are deduplicated by element id
 * before being returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using FENLARIA.DL.RevitAccess;
using FENLARIA.DL.RevitAccess.Helpers;
using FENLARIA.SL;
namespace FENLARIA.BL.BuisinessServices
{
    public class GroupElementProcessor
    {
        private readonly Document _document;
        private readonly IRevitDataProvider _revitDataProvider;
        private readonly IApplicationDialogsService _dialogsService;
        public GroupElementProcessor(IRevitDataProvider revitDataProvider, IApplicationDialogsService applicationDialogsService)
        {
            _revitDataProvider = revitDataProvider;
            _dialogsService = applicationDialogsService;
            // The document is read once here, so this instance keeps working on the document that
            // was active when it was built.
            _document = revitDataProvider.ActiveDocument;
        }
        /// <summary>
        /// Throws on a null collection; otherwise never returns null, and UserCancelled marks both
        /// a Cancel choice and a failed ungroup.
        /// </summary>
        public GroupProcessingResult ExtractAreasFromSelection(ICollection<ElementId> selectedElementIds)
        {
            if (selectedElementIds == null)
            {
                throw new ArgumentNullException("selectedElementIds");
            }

            GroupProcessingResult groupProcessingResult = new GroupProcessingResult();
            SelectionCategories selectionCategories = CategorizeSelection(selectedElementIds);
            // With no groups selected, no dialog is shown and only the directly selected areas and
            // tags are returned.
            if (!selectionCategories.Groups.Any())
            {
                AddDirectSelection(groupProcessingResult, selectionCategories);
                RemoveDuplicates(groupProcessingResult);
                return groupProcessingResult;
            }
            // The dialog gets the total group count and how many of those groups contain nested
            // groups.
            int groupsWithNestedGroups = selectionCategories.Groups.Count((Group g) =>
                HasNestedGroups(g));

            int count = selectionCategories.Groups.Count;
            GroupHandlingOption groupHandlingOption = AskGroupHandling(count, groupsWithNestedGroups);

            // Cancel returns before AddDirectSelection, so the result holds no areas or tags at
            // all.
            if (groupHandlingOption == GroupHandlingOption.Cancel)
            {
                groupProcessingResult.HandlingOption = GroupHandlingOption.Cancel;
                groupProcessingResult.UserCancelled = true;
                return groupProcessingResult;
            }
            AddDirectSelection(groupProcessingResult, selectionCategories);
            if (groupHandlingOption == GroupHandlingOption.Skip)
            {
                groupProcessingResult.HandlingOption = GroupHandlingOption.Skip;
                RemoveDuplicates(groupProcessingResult);
                return groupProcessingResult;
            }
            List<Autodesk.Revit.DB.Area> list;
            List<ElementId> groupsProcessed;
            // Any option other than Cancel, Skip or ProcessInPlace falls through to the ungroup
            // branch.
            if (groupHandlingOption == GroupHandlingOption.ProcessInPlace)
            {
                groupProcessingResult.HandlingOption = GroupHandlingOption.ProcessInPlace;
                list = SelectAreasInPlace(selectionCategories.Groups, GroupHandlingOption.ProcessInPlace, out groupsProcessed);
            }
            else
            {
                List<ElementId> ungroupedElementIds;
                bool ungrouped = UngroupRecursively(selectionCategories.Groups, out ungroupedElementIds, out groupsProcessed);
                // On failure the result keeps the direct selection already added but returns
                // before RemoveDuplicates, and the partly filled out lists are not used.
                if (!ungrouped)
                {
                    groupProcessingResult.HandlingOption = GroupHandlingOption.UngroupAndProcess;
                    groupProcessingResult.UserCancelled = true;
                    return groupProcessingResult;
                }
                // The ungrouped ids can include nested group ids and other element types;
                // GetAreasFromIds keeps only the Area elements.
                list = GetAreasFromIds(ungroupedElementIds);
            }
            groupProcessingResult.GroupsProcessed.AddRange(groupsProcessed);
            groupProcessingResult.Areas.AddRange(list);
            RemoveDuplicates(groupProcessingResult);
            return groupProcessingResult;
        }
        /// <summary>
        /// Skips null, invalid and unresolved ids; elements that are not a Group, Area or AreaTag
        /// are ignored, and for a selected area that sits inside a group, its GroupId is recorded
        /// in ProcessedGroupIds.
        /// </summary>
        private SelectionCategories CategorizeSelection(ICollection<ElementId> elementIds)
        {
            SelectionCategories selectionCategories = new SelectionCategories();
            foreach (ElementId item in elementIds)
            {
                if (item == null || item == ElementId.InvalidElementId)
                {
                    continue;
                }
                Element element = _document.GetElement(item);
                if (element == null)
                {
                    continue;
                }
                Group group = element as Group;
                if (group != null)
                {
                    selectionCategories.Groups.Add(group);
                    continue;
                }

                Area area = element as Area;
                if (area != null)
                {
                    selectionCategories.Areas.Add(area);
                    if (GroupHelper.IsGrouped(area))
                    {
                        selectionCategories.ProcessedGroupIds.Add(area.GroupId);
                    }
                    continue;
                }
                AreaTag areaTag = element as AreaTag;
                if (areaTag != null)
                {
                    selectionCategories.AreaTags.Add(areaTag);
                }
            }
            return selectionCategories;
        }
        private GroupHandlingOption AskGroupHandling(int groupCount, int groupsWithNestedGroups)
        {
            return _dialogsService.ShowGroupHandlingDialog(groupCount, groupsWithNestedGroups);
        }
        private static void AddDirectSelection(GroupProcessingResult result, SelectionCategories selectionCategories)
        {
            result.Areas.AddRange(selectionCategories.Areas);
            result.AreaTags.AddRange(selectionCategories.AreaTags);
        }
        /// <summary>
        /// Keeps the first element for each Id.Value, and GroupBy keeps first-seen order. Example:
        /// areas [A1, A2, A1] and tags [T1, T1] give 5 before and 3 after, so DuplicatesRemoved is
        /// 2.
        /// </summary>
        private static void RemoveDuplicates(GroupProcessingResult result)
        {
            int countBefore = result.Areas.Count + result.AreaTags.Count;
            result.Areas = result.Areas.GroupBy((Area d) => d.Id.Value).Select((IGrouping<long, Area> g) => g.First()).ToList();
            result.AreaTags = result.AreaTags.GroupBy((AreaTag t) => t.Id.Value).Select((IGrouping<long, AreaTag> g) => g.First()).ToList();
            int countAfter = result.Areas.Count + result.AreaTags.Count;
            result.DuplicatesRemoved = Math.Max(0, countBefore - countAfter);
        }
        /// <summary>
        /// Every input group id goes into groupsProcessed, even for groups without areas; members
        /// are gathered recursively and the model is not changed.
        /// </summary>
        private List<Autodesk.Revit.DB.Area> SelectAreasInPlace(List<Group> groups, GroupHandlingOption option, out List<ElementId> groupsProcessed)
        {
            groupsProcessed = new List<ElementId>();
            // An empty or null list returns before the option check, so an invalid option only
            // throws when groups exist.
            if (groups == null || groups.Count == 0)
            {
                return new List<Autodesk.Revit.DB.Area>();
            }
            if (option != GroupHandlingOption.ProcessInPlace)
            {
                throw new InvalidOperationException("SelectAreasInPlace called with invalid option");
            }

            List<ElementId> list = new List<ElementId>();
            foreach (Group item in groups)
            {
                groupsProcessed.Add(item.Id);
                var allMembers = GroupHelper.GetAllMembersRecursive(_document, item);
                list.AddRange(allMembers);
            }
            return GetAreasFromIds(list);
        }
        /// <summary>
        /// Returns true with empty lists for null or empty input, and false after showing a warning
        /// if any call inside throws.
        /// </summary>
        private bool UngroupRecursively(List<Group> groups, out List<ElementId> ungroupedElementIds, out List<ElementId> groupsProcessed)
        {
            ungroupedElementIds = new List<ElementId>();
            groupsProcessed = new List<ElementId>();
            if (groups == null || groups.Count == 0)
            {
                return true;
            }
            try
            {
                // Tracks queued group ids so a group listed twice, or met again as a child, is
                // ungrouped only once.
                HashSet<long> hashSet = new HashSet<long>();
                Queue<Group> queue = new Queue<Group>();
                foreach (Group item in groups)
                {
                    // Groups whose recursive members hold no Area are never queued and stay
                    // grouped.
                    if (item != null && !hashSet.Contains(item.Id.Value) && ContainsAreas(item))
                    {
                        queue.Enqueue(item);
                        hashSet.Add(item.Id.Value);
                    }
                }

                while (queue.Count > 0)
                {
                    Group group = queue.Dequeue();
                    if (group == null)
                    {
                        continue;
                    }
                    groupsProcessed.Add(group.Id);
                    // The returned member ids are the only link to nested groups, which are found
                    // by resolving each id below.
                    ICollection<ElementId> ungroupedIds = group.UngroupMembers();
                    if (ungroupedIds == null || ungroupedIds.Count == 0)
                    {
                        continue;
                    }

                    ungroupedElementIds.AddRange(ungroupedIds);
                    foreach (ElementId memberId in ungroupedIds)
                    {
                        Group childGroup = _document.GetElement(memberId) as Group;
                        if (childGroup != null)
                        {
                            long value = childGroup.Id.Value;
                            // A released child group is queued only if it also contains areas, so
                            // ungrouping goes down level by level only along branches that hold
                            // areas.
                            if (!hashSet.Contains(value) && ContainsAreas(childGroup))
                            {
                                queue.Enqueue(childGroup);
                                hashSet.Add(value);
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                _dialogsService.Warning("Failed to ungroup: " + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Keeps input order and repeats; duplicates are removed later by RemoveDuplicates in the
        /// caller.
        /// </summary>
        private List<Autodesk.Revit.DB.Area> GetAreasFromIds(IEnumerable<ElementId> elementIds)
        {
            if (elementIds == null)
            {
                return new List<Autodesk.Revit.DB.Area>();
            }
            List<Autodesk.Revit.DB.Area> list = new List<Autodesk.Revit.DB.Area>();
            foreach (ElementId item in elementIds)
            {
                // Ids that resolve to nothing or to a non-Area element are skipped.
                if (item != null && item != ElementId.InvalidElementId && _document.GetElement(item) is Autodesk.Revit.DB.Area area)
                {
                    list.Add(area);
                }
            }
            return list;
        }
        /// <summary>
        /// Returns on the first Area found in the recursive member list; a null group or one with
        /// no areas gives false.
        /// </summary>
        private bool ContainsAreas(Group group)
        {
            if (group == null)
            {
                return false;
            }
            var allMembers = GroupHelper.GetAllMembersRecursive(_document, group);
            foreach (ElementId item in allMembers)
            {
                Element element = _document.GetElement(item);
                if (element is Autodesk.Revit.DB.Area)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Passes the stored document to GroupHelper; the result feeds only the nested-group count
        /// shown in the dialog.
        /// </summary>
        private bool HasNestedGroups(Group group)
        {
            return GroupHelper.HasNestedGroups(_document, group);
        }
    }
}
