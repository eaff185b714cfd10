using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Which part of a data source's entries is loaded: the departments (top folders) chosen in
    /// the data source's settings, and those given on the command line for this run.
    /// </summary>
    [Serializable]
    public class DataSourceFilters
    {
        [XmlIgnore]
        public List<string> DepartmentCommandLine { get; set; } = new List<string>();

        public List<string> Departments { get; set; } = new List<string>();

        public bool HasDepartments => (this.Departments != null && this.Departments.Count > 0) || (this.DepartmentCommandLine != null && this.DepartmentCommandLine.Count > 0);

        public bool HasFilters => this.HasDepartments;

        public DataSourceFilters Clone()
        {
            return new DataSourceFilters
            {
                Departments = (this.Departments ?? new List<string>()).ToList(),
                DepartmentCommandLine = (this.DepartmentCommandLine ?? new List<string>()).ToList()
            };
        }
    }
}
