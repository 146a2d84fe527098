/*
 * Abstract base for the area boundary rule models, holding a rule's type, name and priority as
 * observable properties built on the toolkit's ObservableObject; derived rules add their own
 * setting with the same setter pattern.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using FENLARIA.BL.AutoBoundary;

namespace FENLARIA.PL.AutoBoundary
{
    public abstract class AutoAreaBoundaryBaseRulePM : ObservableObject
    {
        private RuleType type;
        private string name;
        private RulePriority priority;

        public RuleType Type { get => type; set { SetProperty(ref type, value); OnPropertyChanged(nameof(Type)); } }
        public string Name { get => name; set { SetProperty(ref name, value); OnPropertyChanged(nameof(Name)); } }
        public RulePriority Priority { get => priority; set { SetProperty(ref priority, value); OnPropertyChanged(nameof(Priority)); } }
    }
}
