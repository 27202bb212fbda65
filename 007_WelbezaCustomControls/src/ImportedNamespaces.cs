// Namespaces that the pieces of this library import with a using but take no type from.
// Each is declared empty here so those using lines resolve.
namespace Welbeza.ALControl { }
namespace MenuFunctions { }
namespace MenuActionParameters { }
namespace ALAjaxPage { }
namespace ALAJAXPage { }
namespace SolutionsCommon { }
namespace Welbeza.AppLibrary { }
namespace Welbeza.ApplicationFramework { }
namespace Welbeza.Common { }
namespace Welbeza.CommonTypes { }
namespace Welbeza.DAO.Query { }
namespace Welbeza.Solutions.SolutionsBase.QueryManager { }
namespace Welbeza.Solutions.Crypter { }
namespace XmlPopulater { }
namespace Welbeza.AccessToSolution.Utility { }
namespace Welbeza.DataAccess { }
namespace Welbeza.CustomControls.Container { }
namespace Welbeza.Validator { }
namespace Welbeza.ActionCenter { }
namespace Welbeza.ReportConvert { }
namespace Welbeza.Business.Common { }
