namespace GeServerAgent.Model.Service
{
    public partial class AreaGroupService
    {
    }
}
