/*
 * Holds one Repository row. FromDataReader wraps a reader's current row in a DataRow, so ToEntity
 * does the mapping for both sources.
 */
using System;
using System.Data;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// A vault of a data source: a named set of entries with its own image and offline rule.
    /// </summary>
    [Serializable]
    public class RepositoryEntity
    {
        /// <summary>
        /// A new vault gets a fresh ID and allows offline use, like the column's default of 1.
        /// ToEntity replaces both with the row's values.
        /// </summary>
        public RepositoryEntity()
        {
            this.ID = Guid.NewGuid();
            this.IsAllowedOffline = true;
        }

        public string Description { get; set; }

        public Guid ID { get; set; }

        public byte[] ImageBytes { get; set; }

        public string ImageName { get; set; }

        public bool IsAllowedOffline { get; set; }

        public string Name { get; set; }

        public RepositorySettings RepositorySettings { get; set; }

        /// <summary>
        /// Reads the current row of a reader holding ID, Name, ImageBytes, ImageName,
        /// IsAllowedOffline and RepositorySettings.
        /// </summary>
        public static RepositoryEntity FromDataReader(IDataReader dataReader)
        {
            // Columns typed object take each value as the reader gives it, DBNull included. The
            // reader must already be positioned on a row, with Read() having returned true.
            var table = new DataTable();
            for (var i = 0; i < dataReader.FieldCount; i++)
            {
                table.Columns.Add(dataReader.GetName(i), typeof(object));
            }

            var values = new object[dataReader.FieldCount];
            dataReader.GetValues(values);
            return ToEntity(table.Rows.Add(values));
        }

        public static RepositoryEntity ToEntity(DataRow row)
        {
            // The image becomes null when the column is NULL, because as byte[] yields null for
            // DBNull.
            return new RepositoryEntity
            {
                ID = row.GetGuidField("ID"),
                Name = row.GetStringField("Name"),
                Description = row.GetStringField("Description"),
                ImageBytes = row.GetField("ImageBytes") as byte[],
                ImageName = row.GetStringField("ImageName"),
                IsAllowedOffline = row.GetBoolField("IsAllowedOffline", true),
                RepositorySettings = RepositorySettings.FromXML(row.GetStringField("RepositorySettings"))
            };
        }

        /// <summary>
        /// Returns Name, so a vault shows by its name wherever it is turned into text.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }
    }
}
