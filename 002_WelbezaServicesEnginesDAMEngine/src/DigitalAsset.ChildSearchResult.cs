// The DigitalAsset member that holds the result of the child-asset searches of DigitalAsset.ChildAssets.cs.
namespace Welbeza.Services.Engines.DAMEngine
{
    public partial class DigitalAsset
    {
        /// <summary>The result of the last search run by the child-asset helpers of DigitalAsset.ChildAssets.cs.</summary>
        private string ResultXml;
    }
}
