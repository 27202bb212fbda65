// Namespaces that the pieces of this library import with a using but take no type from.
// Each is declared empty here so those using lines resolve.
namespace Welbeza.Data { }
namespace Welbeza.ControlCommon.ControlFacade { }
namespace Welbeza.Solutions.Logging { }
namespace ALSearch { }
namespace Welbeza.Solutions.WSReferences.DataManagementWS { }
namespace Welbeza.Solutions.WSReferences.UtilitiesWS { }
namespace ALCC_TaskPane { }
namespace Welbeza.SolutionsServices { }
namespace Welbeza.ALWebServiceInterface.ALCC_FormInterface { }
namespace Welbeza.ALWebServiceInterface.ALCC_InfraInterface { }
namespace Welbeza.WSObjects { }
namespace Welbeza.CommonException { }
namespace Welbeza.TraceHandler { }
namespace Welbeza.WebServiceReferences { }
namespace Welbeza.ErrorHandler { }
namespace Welbeza.ApplicationConfig { }
namespace Welbeza.ResourceHandler { }
