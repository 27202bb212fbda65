// Stand-in for the TMS web service's calls that the facades make (Welbeza.WebServices.ALTMSWS): the proxy class is in
// stubs/Platform; these add the type-manager calls, handed to the type manager (TMEngine) in this process.
using Welbeza.Services.Engines.TMSEngine;

namespace Welbeza.WebServices.ALTMSWS
{
    /// <summary>The type-manager calls of the TMS web service.</summary>
    public static class ALTMSWSTypeCalls
    {
        /// <summary>A type's schema: TYPE/FIELDCOLLECTION/FIELD{FIELDNAME, ...}.</summary>
        public static string GetTypeInfobyName(this ALTMSWS obj_Proxy, string ObjectType, string TypeName, ref string OutputXml)
        {
            return Engine(obj_Proxy).GetTypeInfobyName(ObjectType, TypeName, ref OutputXml);
        }

        /// <summary>The types a type relates to: RELATIONSHIPTYPECOLLECTION/ENTITYCOLLECTION|FACETCOLLECTION/RELATIONSHIPTYPE.</summary>
        public static string GetAssociatedObjectTypes(this ALTMSWS obj_Proxy, string ObjectType, string ObjectTypeName, ref string OutputXml)
        {
            return Engine(obj_Proxy).GetAssociatedObjectTypes(ObjectType, ObjectTypeName, ref OutputXml);
        }

        private static TMEngine Engine(ALTMSWS obj_Proxy)
        {
            ALServiceHeader obj_Header = obj_Proxy.ALServiceHeaderValue;
            return new TMEngine(obj_Header.UserID, obj_Header.Language, obj_Header.TenantName);
        }
    }
}
