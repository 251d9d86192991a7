namespace GeServerAgent.Model.Service
{
    public partial class SerialCodeService
    {
        public static SerialCodeService Instance { get; } = new SerialCodeService();
    }
}
