using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// One $VARIABLE$ that VariableManager knows: its name (without the dollar signs), where it
    /// may stand (its modes) and the action that gives its value for an entry.
    /// </summary>
    public class VariableDefinition
    {
        public VariableDefinition(string name, string groupName, string description, VariableMode[] supportedModes, VariableManager.ProcessVariableAction action, bool visible, bool supportAdhoc, bool supportGlobal)
        {
            this.Name = name;
            this.GroupName = groupName;
            this.Description = description;
            this.SupportedModes = supportedModes ?? new VariableMode[0];
            this.Action = action;
            this.Visible = visible;
            this.SupportAddhoc = supportAdhoc;
            this.SupportGlobal = supportGlobal;
        }

        public VariableManager.ProcessVariableAction Action { get; }

        public string Description { get; }

        public string GroupName { get; }

        public string Name { get; }

        /// <summary>
        /// Whether the plain $NAME$ form is replaced in an entry's fields: true for the variables
        /// of an entry (Default or Uri) and for the global ones, which need no entry.
        /// </summary>
        public bool SupportDefault => this.IsSupportedMode(VariableMode.Default);

        /// <summary>
        /// Whether the variable is replaced when the text is resolved ad hoc (typed in a quick
        /// connect or a macro), where password-like values must stay hidden.
        /// </summary>
        public bool SupportAddhoc { get; }

        public VariableMode[] SupportedModes { get; }

        /// <summary>
        /// Whether FormatGlobal replaces it in texts that belong to no entry.
        /// </summary>
        public bool SupportGlobal { get; }

        /// <summary>
        /// Whether it is listed to the user.
        /// </summary>
        public bool Visible { get; }

        /// <summary>
        /// The name as the user sees it in the list of one mode, e.g. $PARENT_HOST$.
        /// </summary>
        public string GetFormatedName(VariableMode variableMode)
        {
            return this.GetVariableName(variableMode);
        }

        /// <summary>
        /// The text replaced in that mode: $NAME$ for an entry's own fields, URLs and global
        /// texts, $PARENT_NAME$ for the parent, $COMPUTER_NAME$ (and the other folder kinds)
        /// for a folder.
        /// </summary>
        public string GetVariableName(VariableMode variableMode)
        {
            switch (variableMode)
            {
                case VariableMode.Default:
                case VariableMode.Uri:
                case VariableMode.Global:
                case VariableMode.IPv6:
                    return "$" + this.Name + "$";
                default:
                    return "$" + variableMode.ToString().ToUpperInvariant() + "_" + this.Name + "$";
            }
        }

        /// <summary>
        /// Whether the variable may stand in that mode. Uri variables work everywhere an entry
        /// does (its own fields and its parent's), and global ones in an entry's own fields too.
        /// </summary>
        public bool IsSupportedMode(VariableMode variableMode)
        {
            if (this.SupportedModes.Contains(variableMode))
            {
                return true;
            }

            switch (variableMode)
            {
                case VariableMode.Default:
                    return this.SupportedModes.Contains(VariableMode.Uri) || this.SupportedModes.Contains(VariableMode.Global);
                case VariableMode.Parent:
                    return this.SupportedModes.Contains(VariableMode.Uri);
                default:
                    return false;
            }
        }

        public override string ToString()
        {
            return this.GetVariableName(VariableMode.Default);
        }
    }
}
