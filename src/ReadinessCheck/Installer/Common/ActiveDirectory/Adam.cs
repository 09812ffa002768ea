/*
 * Reads an instance's LDAP port from the local machine registry and builds an LDAP path to one
 * directory object. Every method then works on that object through one shared DirectoryEntry,
 * created on first use and reused afterward. That entry handles its members, its own properties
 * and its child objects. Most methods log failures and report them as null, false or a silent
 * return. CreateRole instead throws. Dispose releases the shared entry.
 */
using System.Collections.Generic;
using System.DirectoryServices;
using Installer.Common.Objects;
using Microsoft.Win32;

using Installer.Common.System;


namespace Installer.Common.ActiveDirectory
{
	public class Adam : global::System.IDisposable
	{
		public string LdapPath { get; private set; }

		public int LdapPort { get; private set; }

		private DirectoryEntry _directoryEntry;

		/// <summary>
		/// Created on first access rather than in the constructor, so building an Adam does not
		/// contact the directory.
		/// </summary>
		private DirectoryEntry DirectoryEntry => _directoryEntry ?? (_directoryEntry = new DirectoryEntry(LdapPath));

		public Adam(string hostName, string instanceName, string objectDN)
		{
			// The port comes from the Parameters key of the named instance's service on this
			// machine's HKLM hive.
			LdapPort = RegistryEx.GetRegistryValueData<int>(
				hive   : Registry.LocalMachine,
				keyRef : $@"SYSTEM\CurrentControlSet\Services\ADAM_{instanceName}\Parameters",
				value  : "Port LDAP"
			);
			LdapPath = $"LDAP://{hostName}:{LdapPort}/{objectDN}";
			Logging.LogInfo($"Creating DirectoryEntry: {LdapPath}");
		}

		public object GetProperty(string propertyName)
		{
			try
			{
				// A null result can mean an empty property or a logged failure; callers cannot
				// tell these apart.
				return DirectoryEntry.Properties[propertyName]?.Value;
			}
			catch (global::System.Exception err)
			{
				Logging.LogError($"Get property {propertyName} failed with error: {err.Message}");
				return null;
			}
		}

		public void AddMember(string accountNameDn)
		{
			Logging.LogInfo($"AccountNameDN: {accountNameDn}");

			try
			{
				// Checking first makes repeated adds harmless, and CommitChanges runs only when
				// the member list actually changes.
				if (DirectoryEntry.Properties["member"].Contains(accountNameDn))
				{
					Logging.LogInfo("Member already exists.");
					return;
				}

				DirectoryEntry.Properties["member"].Add(accountNameDn);
				DirectoryEntry.CommitChanges();
				Logging.LogInfo("Successfully added member.");
			}
			catch when (Logging.LogException("Adding member entry failed."))
			{
			}
		}

		public void RemoveMember(string accountNameDn)
		{
			Logging.LogInfo($"AccountNameDN: {accountNameDn}");

			try
			{
				// Mirrors AddMember, so removing an absent member only logs and returns.
				if (!DirectoryEntry.Properties["member"].Contains(accountNameDn))
				{
					Logging.LogInfo("Member does not exist.");
					return;
				}

				DirectoryEntry.Properties["member"].Remove(accountNameDn);
				DirectoryEntry.CommitChanges();
				Logging.LogInfo("Successfully removed member.");
			}
			catch when (Logging.LogException("Removing member entry failed."))
			{
			}
		}

		public bool AddChildren(string objectName, string schemaClassName)
		{
			try
			{
				// The child is committed at once; a failure such as an existing name is logged and
				// returned as false.
				DirectoryEntry.Children.Add(objectName, schemaClassName).CommitChanges();
				return true;
			}
			catch (global::System.Exception err)
			{
				Logging.LogError($"Adding children failed: {err.Message}");
				return false;
			}
		}

		public bool RenameChildren(string objectNameOld, string objectNameNew)
		{
			try
			{
				// A missing child is logged but still returns true, so true means "no error", not
				// "renamed".
				using (DirectoryEntry children = DirectoryEntry.Children.Find(objectNameOld))
				{
					children?.Rename(objectNameNew);

					Logging.LogInfo(children != null
						? $"Successfully renamed {objectNameOld} to {objectNameNew}."
						: $"Children {objectNameOld} does not exist.");
				}
				return true;
			}
			catch (global::System.Exception err)
			{
				Logging.LogError($"Rename children failed: {err.Message}");
				return false;
			}
		}

		public List<DirectoryEntry> GetChildrens()
		{
			try
			{
				List<DirectoryEntry> result = new List<DirectoryEntry>();
				// The child entries are handed to the caller undisposed, and the caller must
				// dispose them. On failure null is returned, not an empty list.
				foreach (DirectoryEntry child in DirectoryEntry.Children)
				{
					result.Add(child);
				}

				return result;
			}
			catch (global::System.Exception err)
			{
				Logging.LogError($"Get children failed: {err.Message}");
				return null;
			}
		}

		public bool AddChildrenAndSetProperties(string objectName, string schemaClassName, PropertyList properties)
		{
			try
			{
				// Disposed on every path, including the early return when a property cannot be
				// set.
				using (DirectoryEntry children = DirectoryEntry.Children.Add(objectName, schemaClassName))
				{
					foreach (Property property in properties)
					{
						try
						{
							children.Properties[property.Name].Value = property.Value;
						}
						catch (global::System.Exception err)
						{
							Logging.LogError($"Setting Property {property.Name} failed with error: {err.Message}");
							// Returning before CommitChanges means the child is never written when
							// any property fails.
							return false;
						}
					}

					children.CommitChanges();
				}

				return true;
			}
			catch (global::System.Exception err)
			{
				Logging.LogError($"Adding children failed: {err.Message}");
				return false;
			}
		}

		public bool AddProperties(PropertyList properties)
		{
			try
			{
				// Unlike AddChildrenAndSetProperties, a failing property only warns. The commit
				// still runs with the properties that succeeded, and the method returns true.
				foreach (Property property in properties)
				{
					try
					{
						// An existing property is overwritten with the new value, while a missing
						// one is added.
						if (DirectoryEntry.Properties.Contains(property.Name))
						{
							Logging.LogInfo($"Property {property.Name} exist. Set value to {property.Value}");
							DirectoryEntry.Properties[property.Name].Value = property.Value;
						}
						else
						{
							Logging.LogInfo($"Property {property.Name} does not exist. Adding property with value {property.Value}");
							DirectoryEntry.Properties[property.Name].Add(property.Value);
						}
					}
					catch (global::System.Exception err)
					{
						Logging.LogWarn($"Adding property {property.Name} failed: {err.Message}");
					}
				}

				DirectoryEntry.CommitChanges();
				return true;
			}
			catch (global::System.Exception err)
			{
				Logging.LogError($"Adding properties failed: {err.Message}");
				return false;
			}
		}

		public void CreateRole(string roleName, string roleDescription, string roleDn)
		{
			try
			{
				try
				{
					// Existence is judged by Find throwing. Any exception, not only "not found",
					// leads to a creation attempt.
					DirectoryEntry.Children.Find(roleDn, "group");
					Logging.LogInfo($"Role {roleName} already exists");
				}
				catch (global::System.Exception err)
				{
					Logging.LogInfo($"Search for Role {roleName} failed with: {err.Message}.");
					DirectoryEntry adminRole = DirectoryEntry.Children.Add(roleDn, "group");
					adminRole.Properties["displayName"].Add(roleName);
					adminRole.Properties["description"].Add(roleDescription);
					adminRole.CommitChanges();
				}
			}
			catch (global::System.Exception err)
			{
				// Creation failures surface as a new exception that carries only the original
				// message text.
				throw new global::System.Exception($"Create role failed: {err.Message}");
			}
		}

		public void Dispose()
		{
			Dispose(true);
			global::System.GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Only the shared entry needs releasing, and only on the explicit Dispose path.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				DirectoryEntry?.Dispose();
			}
		}
	}
}
