/// <summary>
/// Identifies a client by the id and name given to the constructor. The host name stays null and
/// the port 0 until they are assigned.
/// </summary>
public class CVClientItem
{
	private string name;
	private int id;
	private string net_hostname;
	private ulong _evmgrcport;



	public CVClientItem(int _id, string _name)
	{
		name = _name;
		id = _id;
	}
	public int Id
	{
		get
		{
			return id;
		}
		set
		{
			id = value;
		}
	}
	public string Name
	{
		get
		{
			return name;
		}
		set
		{
			name = value;
		}
	}
	public string ClientHostName
	{
		get
		{
			return net_hostname;
		}
		set
		{
			net_hostname = value;
		}
	}
	public ulong EvMgrCPort
	{
		get
		{
			return _evmgrcport;
		}
		set
		{
			_evmgrcport = value;
		}
	}
}
