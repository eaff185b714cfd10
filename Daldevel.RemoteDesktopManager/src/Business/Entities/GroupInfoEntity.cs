using System;
using System.Data;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Business.BaseClasses;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// A security group of a data source; entries belong to one through their SecurityGroup.
    /// </summary>
    [Serializable]
    public class GroupInfoEntity : BaseEntity
    {
        public GroupInfoEntity()
        {
            this.ID = Guid.NewGuid();
        }

        public string Description { get; set; }

        public Guid ID { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// The name the group had when it was read, to find it again when renamed.
        /// </summary>
        [XmlIgnore]
        public string OriginalName { get; set; }

        public static GroupInfoEntity ToEntity(DataRow row)
        {
            var name = row.GetStringField("Name");
            return new GroupInfoEntity
            {
                ID = row.GetGuidField("ID"),
                Name = name,
                OriginalName = name,
                Description = row.GetStringField("Description")
            };
        }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
