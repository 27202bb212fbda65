using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Welbeza.Examples
{
    /// <summary>
    /// Does the web-service host's part for an engine: creates an engine class (or a facade) of a part for a user, language and tenant,
    /// calls one public method with the arguments given (@file reads a file's text; out parameters take none), and prints what
    /// comes back. With no METHOD it only creates the engine class and prints "CREATED: " and its type.
    /// --config names the host's configuration file (appSettings such as DefaultPath), as a web service has its Web.config.
    /// Usage: EngineExample [--session N] [--user N] [--lang L] [--tenant T] [--config FILE] ASSEMBLY CLASS [METHOD [ARG...]]
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            ulong ulng_Session = 0, ulng_User = 102;
            string str_Language = "English", str_Tenant = "Acme";
            int int_Arg = 0;
            for (; int_Arg + 1 < args.Length && args[int_Arg].StartsWith("--"); int_Arg += 2)
            {
                switch (args[int_Arg])
                {
                    case "--session": ulng_Session = ulong.Parse(args[int_Arg + 1]); break;
                    case "--user": ulng_User = ulong.Parse(args[int_Arg + 1]); break;
                    case "--lang": str_Language = args[int_Arg + 1]; break;
                    case "--tenant": str_Tenant = args[int_Arg + 1]; break;
                    case "--config":
                        AppDomainSetup obj_Setup = new AppDomainSetup();
                        obj_Setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
                        obj_Setup.ConfigurationFile = Path.GetFullPath(args[int_Arg + 1]);
                        int int_Config = int_Arg;
                        return AppDomain.CreateDomain("Host", null, obj_Setup).ExecuteAssembly(Assembly.GetExecutingAssembly().Location,
                            args.Where((a, i) => i != int_Config && i != int_Config + 1).ToArray());
                }
            }
            if (args.Length - int_Arg < 2)
            {
                Console.Error.WriteLine("usage: EngineExample [--session N] [--user N] [--lang L] [--tenant T] [--config FILE] ASSEMBLY CLASS [METHOD [ARG...]]");
                return 2;
            }
            Assembly obj_Assembly = Assembly.Load(args[int_Arg]);
            Type obj_Type = obj_Assembly.GetTypes().First(t => t.Name == args[int_Arg + 1] || t.FullName == args[int_Arg + 1]);
            if (args.Length - int_Arg == 2)
            {
                Console.WriteLine("CREATED: " + CreateEngine(obj_Type, ulng_Session, ulng_User, str_Language, str_Tenant).GetType().FullName);
                return 0;
            }
            string[] arr_Values = args.Skip(int_Arg + 3).Select(a => a.StartsWith("@") ? File.ReadAllText(a.Substring(1)) : a).ToArray();
            MethodInfo obj_Method = obj_Type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
                .First(m => m.Name == args[int_Arg + 2] && m.GetParameters().Count(p => !p.IsOut) == arr_Values.Length);

            object obj_Engine = obj_Method.IsStatic ? null : CreateEngine(obj_Type, ulng_Session, ulng_User, str_Language, str_Tenant);
            ParameterInfo[] arr_Params = obj_Method.GetParameters();
            object[] arr_Args = new object[arr_Params.Length];
            for (int i = 0, j = 0; i < arr_Params.Length; i++)
            {
                Type obj_ParamType = arr_Params[i].ParameterType.IsByRef ? arr_Params[i].ParameterType.GetElementType() : arr_Params[i].ParameterType;
                arr_Args[i] = arr_Params[i].IsOut ? null : Convert(arr_Values[j++], obj_ParamType);
            }
            object obj_Result = obj_Method.Invoke(obj_Engine, arr_Args);
            // The host outlives the call: the work a class started in the background (a thread it keeps) ends first.
            foreach (FieldInfo obj_Field in obj_Type.GetFields(BindingFlags.NonPublic | BindingFlags.Instance).Where(f => obj_Engine != null && f.FieldType == typeof(System.Threading.Thread)))
            {
                System.Threading.Thread obj_Thread = (System.Threading.Thread)obj_Field.GetValue(obj_Engine);
                if (obj_Thread != null) obj_Thread.Join();
            }
            Console.WriteLine("RETURN: " + (obj_Result == null ? "(null)" : obj_Result.ToString()));
            for (int i = 0; i < arr_Params.Length; i++)
            {
                if (arr_Params[i].ParameterType.IsByRef) Console.WriteLine(arr_Params[i].Name + ": " + (arr_Args[i] == null ? "(null)" : arr_Args[i].ToString()));
            }
            return 0;
        }

        private static object CreateEngine(Type obj_Type, ulong ulng_Session, ulong ulng_User, string str_Language, string str_Tenant)
        {
            ConstructorInfo obj_Ctor = obj_Type.GetConstructor(new[] { typeof(ulong), typeof(ulong), typeof(string), typeof(string) });
            if (obj_Ctor != null) return obj_Ctor.Invoke(new object[] { ulng_Session, ulng_User, str_Language, str_Tenant });
            // A facade (parts 001, 003) takes its session, user, tenant and language as strings.
            obj_Ctor = obj_Type.GetConstructor(new[] { typeof(string), typeof(string), typeof(string), typeof(string) });
            if (obj_Ctor != null) return obj_Ctor.Invoke(new object[] { ulng_Session.ToString(), ulng_User.ToString(), str_Tenant, str_Language });
            return obj_Type.GetConstructor(new[] { typeof(ulong), typeof(string), typeof(string) }).Invoke(new object[] { ulng_User, str_Language, str_Tenant });
        }

        private static object Convert(string str_Value, Type obj_Type)
        {
            if (str_Value == "null") return null;
            if (obj_Type == typeof(string)) return str_Value;
            if (obj_Type.IsEnum) return Enum.Parse(obj_Type, str_Value);
            return System.Convert.ChangeType(str_Value, obj_Type);
        }
    }
}
