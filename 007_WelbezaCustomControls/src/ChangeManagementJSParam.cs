/*
 * Groups four strings naming a schema field, an object type, that type's name and a relationship
 * into one value that can be passed together.
 */
namespace Welbeza.CustomControls
{
    public struct ChangeManagementJSParam
    {
        public string FieldNameInSchema;
        public string ObjectType;
        public string ObjectTypeName;
        public string RelationshipName;
        /// <summary>
        /// Arguments map to fields in declaration order; a default instance of this struct leaves
        /// all four fields null.
        /// </summary>
        public ChangeManagementJSParam(string Fieldnameinschema, string Objecttype, string Objecttypename, string Relatioshipname)
        {
            FieldNameInSchema = Fieldnameinschema;
            ObjectType = Objecttype;
            ObjectTypeName = Objecttypename;
            RelationshipName = Relatioshipname;
        }
    }
}
