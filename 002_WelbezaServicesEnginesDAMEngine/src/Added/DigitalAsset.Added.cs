// Added for the build: the DigitalAsset member DigitalAsset.13.cs uses and no piece of DigitalAsset declares.
namespace Welbeza.Services.Engines.DAMEngine
{
    public partial class DigitalAsset
    {
        /// <summary>The result of the last search run by the child-asset helpers of DigitalAsset.13.cs.</summary>
        private string ResultXml;
    }
}
