/*
 * Picks the WPF data template for a tree row from the row's data, looking each template up by
 * resource key on the container element and falling back to the not-found template.
 */
using System.Windows;
using System.Windows.Controls;
using RENTERIX.PL.Models;

namespace RENTERIX.PL.Behaviors;

internal class TreeItemCatTemplateSelector : DataTemplateSelector
{
	public override DataTemplate SelectTemplate(object item,
		DependencyObject parent)
	{
		var fe = parent as FrameworkElement;

		if (fe != null && item != null && item is TreeItemM)
		{
			var treeItemCatM = item as TreeItemM;

			if (treeItemCatM.Data == null)
			{
				return fe.FindResource("TemplateTreeItemNotFound")
					as DataTemplate;
			}

			// Notes are tested before the folder and file types, so a note gets the note template
			// whatever its type.
			if (treeItemCatM.Data.IsNote)
			{
				return fe.FindResource("TemplateTreeItemNote")
					as DataTemplate;
			}

			if (treeItemCatM.Data is FolderM)
			{
				return fe.FindResource("TemplateTreeItemFolder")
					as DataTemplate;
			}

			if (treeItemCatM.Data is FileM)
			{
				return fe.FindResource("TemplateTreeItemFile")
					as DataTemplate;
			}
		}

		return fe.FindResource("TemplateTreeItemNotFound")
			as DataTemplate;
	}
}
