/// <summary>
/// Plain container for a cloud id, a server URL, a client id and a client name. The empty
/// constructor leaves the ints at 0 and the strings null.
/// </summary>
public class CIServerConfig
{
	private int _cloudID;
	private string _CIServerURL;

	private int _clientID;
	private string _clientName;

	public CIServerConfig()
	{
	}

	public int CloudID
	{
		get
		{
			return _cloudID;
		}
		set
		{
			_cloudID = value;
		}
	}

	public string CIServerURL
	{
		get
		{
			return _CIServerURL;
		}
		set
		{
			_CIServerURL = value;
		}
	}

	public int ClientID
	{
		get
		{
			return _clientID;
		}
		set
		{
			_clientID = value;
		}
	}

	public string ClientName
	{
		get
		{
			return _clientName;
		}
		set
		{
			_clientName = value;
		}
	}
}
