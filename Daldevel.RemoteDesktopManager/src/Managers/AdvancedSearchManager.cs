/*
 * Keeps a fixed registry of search descriptors and manages saved advanced searches, which live in
 * OptionManager.Options.SavedSearchItemParametersList and are matched by Name. Saved searches can
 * be created, replaced in place, exported to a file and imported back, with a prompt when an
 * imported name already exists. Search tests every connection in
 * ConnectionService.ConnectionsCache, and a connection qualifies only if each of its
 * SearchItemData entries accepts it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class AdvancedSearchManager
    {
		/// <summary>
		/// Filled once by the static constructor; the order here is the order Descriptors returns
		/// and GetDescriptor scans.
		/// </summary>
		private static readonly List<SearchDescriptor> descriptors = new List<SearchDescriptor>();

		static AdvancedSearchManager()
		{
			descriptors.Add(new SearchNameDescriptor());
			descriptors.Add(new SearchDescriptionDescriptor());
			descriptors.Add(new SearchConnectionTypeDescriptor());
			descriptors.Add(new SearchStatusDescriptor());
			descriptors.Add(new SearchOSDescriptor());
			descriptors.Add(new SearchHostDescriptor());
			descriptors.Add(new SearchPasswordStrengthDescriptor());
			descriptors.Add(new SearchLastUpdateDateDescriptor());
			descriptors.Add(new SearchCreationDateDescriptor());
			descriptors.Add(new SearchGroupDescriptor());
			descriptors.Add(new SearchSecurityGroupDescriptor());
			descriptors.Add(new SearchIsFavoriteDescriptor());			
			descriptors.Add(new SearchUsernameDescriptor());
			descriptors.Add(new SearchDomainDescriptor());
			descriptors.Add(new SearchCustomFieldDescriptor());
			descriptors.Add(new SearchKeywordDescriptor());
			descriptors.Add(new SearchContactReferenceDescriptor());
			descriptors.Add(new SearchServerRoleDescriptor());
		}

		public static SearchDescriptor[] Descriptors
		{
			get
			{
				// Returns a fresh array on each call, so callers can reorder it without touching
				// the registry, though the descriptor objects are shared.
				return descriptors.ToArray();
			}
		}

		/// <summary>
		/// Stamps the name and description onto the caller's object and appends it; no check is
		/// made for an existing search with the same name.
		/// </summary>
		public static void CreateSearchParameters(SearchItemParameters searchItemParameters, string name, string description)
		{
			searchItemParameters.Name = name;
			searchItemParameters.Description = description;
			OptionManager.Options.SavedSearchItemParametersList.Add(searchItemParameters);
		}

		public static SearchItemParameters EditSavedSearch(SearchItemParameters searchItemParameters, SearchItemParameters newSearchItemParameters, string name, string description)
		{
			List<SearchItemParameters> searchItemParametersList = OptionManager.Options.SavedSearchItemParametersList;

			// A search with no name yet is located by the new name, otherwise by its current name,
			// which lets a rename find the old entry. Names compare with case-sensitive ordinal
			// equality.
			int index = searchItemParameters.Name == null ? 
				searchItemParametersList.FindIndex(parameters => parameters != null && parameters.Name == name) : 
				searchItemParametersList.FindIndex(parameters => parameters != null && parameters.Name == searchItemParameters.Name);

			if (index != -1)
			{
				newSearchItemParameters.Name = name;
				newSearchItemParameters.Description = description;
				searchItemParametersList[index] = newSearchItemParameters;
				return newSearchItemParameters;
			}

			// When nothing matches, the list is left unchanged and an empty SearchItemParameters
			// is returned instead of null.
			return new SearchItemParameters();
		}

		public static void ExportSearchParameters(string path, SearchItemParameters[] searchItemParameters)
		{
			// A null path makes this a no-op.
			if (path == null)
				return;

			SerializationManager.SaveObjectToFile(path, searchItemParameters);
		}

		public static SearchDescriptor GetDescriptor(SearchItemType searchItemType)
		{
			// Returns the first registered descriptor of that type, or null if none is registered.
			foreach (SearchDescriptor descriptor in descriptors)
			{
				if (descriptor.SearchItemType == searchItemType)
				{
					return descriptor;
				}
			}

			return null;
		}        

        public static void ImportSearchParameters(string path)
		{
			try
			{
				// The file must hold a serialized SearchItemParameters array, as
				// ExportSearchParameters writes; anything else casts to null and the import stops
				// quietly.
				var searchItemParametersList = SerializationManager.LoadObjectFromFile(path, typeof(SearchItemParameters[])) as SearchItemParameters[];
				if (searchItemParametersList == null)
					return;
				// Carries the user's choice from one imported item to the next.
				var overrideMessageAction = OverrideMessageAction.Override;

				foreach (var searchItemParameter in searchItemParametersList)
				{
					if (overrideMessageAction != OverrideMessageAction.OverrideAll)
					{
						if (IsSearchParametersExists(searchItemParameter.Name))
						{
							if (overrideMessageAction == OverrideMessageAction.Skip)
							{
								continue;
							}

							var message = string.Format(MsgResources.TheNameXAlreadyExistsDoYouWantToOverrideIt, searchItemParameter.Name);
							switch (UIService.ShowYesNoCancelMessage(ImageResources.StatusWarningLarge, message, UIResources.butNo, UIResources.butYesToAll, UIResources.butYes, string.Empty))
							{
								case System.Windows.Forms.DialogResult.Cancel:
									overrideMessageAction = OverrideMessageAction.Override;
									break;
								case System.Windows.Forms.DialogResult.Yes:
									overrideMessageAction = OverrideMessageAction.Ignore;
									break;
								case System.Windows.Forms.DialogResult.No:
									overrideMessageAction = OverrideMessageAction.OverrideAll;
									break;
							}

							switch (overrideMessageAction)
							{
								case OverrideMessageAction.Ignore:
									continue;

								case OverrideMessageAction.Skip:
									continue;

								case OverrideMessageAction.Cancel:
									return;
							}
						}
					}

					// Existing names are replaced at their current position in the saved list; new
					// names are appended.
					if (IsSearchParametersExists(searchItemParameter.Name))
					{
						EditSavedSearch(OptionManager.Options.SavedSearchItemParametersList.Find(SavedsearchItemParameters => SavedsearchItemParameters != null && SavedsearchItemParameters.Name == searchItemParameter.Name), searchItemParameter, searchItemParameter.Name, searchItemParameter.Description);
					}
					else
					{
						OptionManager.Options.SavedSearchItemParametersList.Add(searchItemParameter);
					}
				}
			}
			catch (Exception exception)
			{
				// A failure is logged and reported once; items merged before it stay in the list.
				LogManager.LogError(exception);
				UIService.ShowErrorMessage(MsgResources.UnableToLoadTheData, false);
			}
		}

		public static bool IsSearchParametersExists(string name)
		{
			foreach (var savedSearchItemParameters in OptionManager.Options.SavedSearchItemParametersArray)
			{
				if (savedSearchItemParameters.Name == name)
					return true;
			}

			return false;
		}

		public static Connection[] Search(SearchItemParameters parameters)
		{
			// Children are tested before their parent, so a matching child appears ahead of its
			// parent in the result; with ParentOnly, children are never examined.
			List<Connection> searchResult = new List<Connection>();
			foreach (Connection connection in ConnectionService.ConnectionsCache)
			{
				if (parameters.SubConnectionMode != SearchItemSubConnectionMode.ParentOnly)
				{
					foreach (Connection child in connection.Children)
					{
						if (IsConnectionIncluded(child, parameters))
						{
							searchResult.Add(child);
						}
					}
				}

				if (IsConnectionIncluded(connection, parameters))
				{
					searchResult.Add(connection);
				}
			}

			return searchResult.ToArray();
		}

		private static bool IsConnectionIncluded(Connection connection, SearchItemParameters parameters)
		{
			// Criteria combine with AND and checking stops at the first rejection; a search with
			// no criteria matches nothing rather than everything.
			if (!parameters.Data.Any())
				return false;

			foreach (SearchItemData data in parameters.Data)
			{
				if (!data.IsIncluded(connection))
				{
					return false;
				}
			}

			return true;
		}
	}
}
