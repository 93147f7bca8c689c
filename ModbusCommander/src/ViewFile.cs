/*
 * Saves and loads a list of views as XML using DataContractSerializer. Save and Load build the
 * serializer with the same known types and the nested resolver, so a file written by one can be
 * read back by the other. When the known-type lookup cannot name a type, the resolver writes that
 * type's full name and its assembly's full name. On reading, it joins the two back together and
 * looks the type up with Type.GetType.
 */
using System;
using System.Linq;
using System.Xml;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Reflection;

namespace ModbusCommander
{
    [DataContract(Namespace = "")]
    public class ViewFile
    {
        /// <summary>
        /// Custom resolver to allow for loading of views from plugin assemblies
        /// </summary>
        public class AllowAllContractResolver : DataContractResolver
        {
            public override bool TryResolveType(Type dataContractType, Type declaredType, DataContractResolver knownTypeResolver, out XmlDictionaryString typeName, out XmlDictionaryString typeNamespace)
            {
                // Known types, meaning the listed ones and the built-ins, keep their normal
                // contract names; only other types fall through to the full-name scheme below.
                if (knownTypeResolver.TryResolveType(dataContractType, declaredType, null, out typeName, out typeNamespace))
                {
                    return true;
                }
                var map = new XmlDictionary();
                typeName = map.Add(dataContractType.FullName);
                typeNamespace = map.Add(dataContractType.Assembly.FullName);
                return true;
            }

            public override Type ResolveName(string typeName, string typeNamespace, Type declaredType, DataContractResolver knownTypeResolver)
            {
                var type = knownTypeResolver.ResolveName(typeName, typeNamespace, declaredType, null);
                if (type != null)
                    return type;

                // The name and namespace are joined into the "TypeName, AssemblyName"
                // assembly-qualified form; Type.GetType returns null if that assembly or type
                // cannot be found.
                type = Type.GetType(typeName + ", " + typeNamespace);
                return IsViewContractType(type, declaredType) ? type : null;
            }

            private static bool IsViewContractType(Type type, Type declaredType)
            {
                // The type must fit the declared member type and be an enum or carry its own
                // DataContract attribute, because inherited attributes are not checked; otherwise
                // null is returned and the name stays unresolved.
                if (type == null || (declaredType != null && !declaredType.IsAssignableFrom(type)))
                    return false;
                return type.IsEnum || type.IsDefined(typeof(DataContractAttribute), false);
            }
        }

        [DataMember]
        public List<View> Views { get; set; }

        static Type[] serializationTypes = new Type[]
        {
            typeof(View),
            typeof(RegisterBlockDefinition),
            typeof(GenericViewEncoder),
        };

        public static void Save(string filename, ViewFile file)
        {
            using (XmlWriter writer = XmlWriter.Create(filename, new XmlWriterSettings() { Indent = true }))
            {
                // Allows object graphs of any size, keeps unknown extension data, does not
                // preserve shared references and uses no surrogate; Load must use the same
                // settings.
                var xml = new DataContractSerializer(typeof(ViewFile),
                                                     serializationTypes,
                                                     int.MaxValue,
                                                     false,
                                                     false,
                                                     null,
                                                     new AllowAllContractResolver());

                xml.WriteObject(writer, file);
            }
        }

        public static ViewFile Load(string filename)
        {
            var xml = new DataContractSerializer(typeof(ViewFile),
                                                 serializationTypes,
                                                 int.MaxValue,
                                                 false,
                                                 false,
                                                 null,
                                                 new AllowAllContractResolver());

            // Opened read-only; the file must already exist.
            using (var stream = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                return (ViewFile)xml.ReadObject(stream);
            }
        }
    }
}
