namespace AppMsg
{
    public class EdgeDriveAssociation
    {
    }
}
