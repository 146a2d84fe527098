using System;
using System.Collections.Generic;

namespace FENLARIA.DL.DataServices.SharedParameters.Models
{
    /// <summary>
    /// One PARAM line of a shared parameter file:
    /// GUID, NAME, DATATYPE, DATACATEGORY, GROUP, VISIBLE, DESCRIPTION, USERMODIFIABLE[, HIDEWHENNOVALUE].
    /// </summary>
    public class SharedParameterDefinition
    {
        public Guid Guid { get; set; }
        public string Name { get; set; }
        public string DataType { get; set; }
        public string DataCategory { get; set; }
        public int GroupId { get; set; }
        public string GroupName { get; set; }
        public bool Visible { get; set; } = true;
        public string Description { get; set; }
        public bool UserModifiable { get; set; } = true;
        public bool HideWhenNoValue { get; set; }
        public string StringTypeId { get; set; }
    }

    /// <summary>One GROUP line of a shared parameter file with the parameters filed under it.</summary>
    public class SharedParameterGroup
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public List<SharedParameterDefinition> Parameters { get; set; } = new();
    }
}
