/*
 * Holds a serializable record of one user's profile: names, company, job, phones, address,
 * country, culture and a Gravatar email. ToEntity fills a record from a DataRow by fixed column
 * names.
 */
using System;
using System.Data;
using Daldevel.Utils;

namespace Daldevel.Sessions.Business.Entities
{
    /// <summary>
    /// The profile of a user: name, company and how to reach them.
    /// </summary>
    [Serializable]
    public class UserProfileEntity
    {
        public string Address { get; set; }

        public string CellPhone { get; set; }

        public string CompanyName { get; set; }

        public string CountryCode { get; set; }

        public string CountryName { get; set; }

        public string Culture { get; set; }

        public string Department { get; set; }

        public string Fax { get; set; }

        public string FirstName { get; set; }

        public string GravatarEmail { get; set; }

        /// <summary>
        /// ID identifies the profile record itself. The user the profile belongs to is identified
        /// by UserID.
        /// </summary>
        public Guid ID { get; set; }

        public string JobTitle { get; set; }

        public string LastName { get; set; }

        public string Phone { get; set; }

        public string State { get; set; }

        /// <summary>
        /// UserID is the key of the user that owns this profile, and it is kept separate from the
        /// profile's own ID.
        /// </summary>
        public Guid UserID { get; set; }

        public string Workphone { get; set; }

        /// <summary>
        /// Reads the profile columns of a user row; the profile's own ID is the column
        /// "UserProfile.ID".
        /// </summary>
        public static UserProfileEntity ToEntity(DataRow row)
        {
            // Every column named here is read from the same row, so the row must carry both the
            // user key "UserID" and the profile key "UserProfile.ID" along with the text columns.
            // How a missing or null value is treated is left to GetGuidField and GetStringField.
            // The property names match the column names one to one, except for ID.
            return new UserProfileEntity
            {
                ID = row.GetGuidField("UserProfile.ID"),
                UserID = row.GetGuidField("UserID"),
                FirstName = row.GetStringField("FirstName"),
                LastName = row.GetStringField("LastName"),
                CompanyName = row.GetStringField("CompanyName"),
                Phone = row.GetStringField("Phone"),
                Fax = row.GetStringField("Fax"),
                State = row.GetStringField("State"),
                Address = row.GetStringField("Address"),
                CountryCode = row.GetStringField("CountryCode"),
                CountryName = row.GetStringField("CountryName"),
                GravatarEmail = row.GetStringField("GravatarEmail"),
                Workphone = row.GetStringField("Workphone"),
                CellPhone = row.GetStringField("CellPhone"),
                JobTitle = row.GetStringField("JobTitle"),
                Department = row.GetStringField("Department"),
                Culture = row.GetStringField("Culture")
            };
        }
    }
}
