/*
 * Holds a user GUID, folder names and a delegated mailbox name; the constructor sets all three so
 * none starts null.
 */
using System.Collections.Generic;

public class DelegateStruct
{
	public string UserGUID;
	public List<string> FolderNames;
	public string delegatedMailboxName;

	public DelegateStruct()
	{
		UserGUID = string.Empty;
		FolderNames = new List<string>();
		delegatedMailboxName = string.Empty;
	}

	/// <summary>
	/// Declared without override, so it hides object.ToString and returns UserGUID only when called
	/// through a DelegateStruct reference.
	/// </summary>
	public string ToString()
	{
		return UserGUID;
	}
}
