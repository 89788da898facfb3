namespace GalvoTro.Util
{
    public partial class DataDiffLogger
    {
    }
}
