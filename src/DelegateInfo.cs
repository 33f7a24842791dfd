/*
 * Describes one delegated mailbox: a user GUID, a user name and a list of folders, each paired
 * with an access right. FolderAccess.isAccess decides whether a folder counts. DisplayNames and
 * GetFolderList both filter the list through it; the first prefixes each folder with the mailbox
 * name, the second returns bare folder names. The list is created on first read, so callers can
 * add to it without assigning it first.
 */
using System.Collections;
using System;
using System.Collections.Generic;

public class DelegateInfo
{

    private String mailboxUserGUID;
    private String mailboxUserName;
    private List<FolderAccess> folderRightsList;
    private ArrayList retDisplayNameList;

    public DelegateInfo()
	{
	    
	}

    /// <summary>
    /// Never returns null: a null field, including one assigned through the setter, is replaced by
    /// an empty list on the next read.
    /// </summary>
    public List<FolderAccess> FolderNameRightsList
    {
        get
        {
            if (folderRightsList == null)
            {
                folderRightsList = new List<FolderAccess>();
            }
            return folderRightsList;

        }
        set
        {
            this.folderRightsList = value;
        }
    }

    
    public String MailBoxUserGUID
    {
        get
        {
            return mailboxUserGUID;
        }
        set
        {
            this.mailboxUserGUID = value;
        }
    }

    public String MailBoxUserName
    {
        get
        {
            return mailboxUserName;
        }
        set
        {
            this.mailboxUserName = value;
        }
    }

    /// <summary>
    /// Built on first read and then cached, so later changes to the folder list or MailBoxUserName
    /// do not show up, and the setter discards its value. With user "UserA" and folders Inbox
    /// ("Read") and Notes ("None"), the result is the single entry "UserA\Inbox".
    /// </summary>
    public ArrayList DisplayNames
    {
        get
        {
            if (retDisplayNameList == null)
            {
                retDisplayNameList = new ArrayList();
                for (int index = 0; index < FolderNameRightsList.Count; index++)
                {
                    FolderAccess access = FolderNameRightsList[index];
                    if (access.isAccess())
                    {
                        retDisplayNameList.Add(MailBoxUserName + "\\" + access.FolderName);
                    }
                }
            }
                      
            return retDisplayNameList;


        }
        set
        {
        }
    }

    /// <summary>
    /// Returns null for an empty list, an empty list when every folder has "None", and otherwise
    /// the accessible names in list order. The null test always passes, because the getter never
    /// returns null.
    /// </summary>
    public List<String> GetFolderList()
    {
       List<String> accessList = null;
        if ((FolderNameRightsList != null) && (FolderNameRightsList.Count > 0))
        {
            accessList = new List<string>();
            for (int index = 0; index < FolderNameRightsList.Count; index++)
            {
                FolderAccess access = FolderNameRightsList[index];
                if (access.isAccess())
                {
                    accessList.Add(access.FolderName);
                }  
            }
        }
        return accessList;
    }

}


public class FolderAccess
{
    private String folder;
    private String rights;

    public FolderAccess()
	{
	    
	}

    public String FolderName
    {
        get
        {
            return folder;
        }
        set
        {
            this.folder = value;
        }
    }
    public String Right
    {
        get
        {
            return rights;
        }
        set
        {
            this.rights = value;
        }
    }

    /// <summary>
    /// An exact, case-sensitive comparison: only "None" denies access, so "none", an empty string
    /// and a null right all count as access.
    /// </summary>
    public Boolean isAccess()
    {
        if (rights != "None")
        {
            return true;
        }
        return false;
    }
}
