using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;

namespace ModbusCommander
{
	/// <summary>
	/// Defines the save file format
	/// </summary>
	[DataContract(Namespace = "")]
	public class SaveFile
	{
		/// <summary>
		/// Allows the save file to identify its version. Try to dump it at its full resolution and try a file conversion.
		/// </summary>
		[DataMember]
		public uint Version { get; set; }

		/// <summary>
		/// The list of view groups to save
		/// </summary>
		[DataMember]
		public IList<ViewGroup> Data { get; set; }

		/// <summary>
		/// The optimized register definitions ( or register definitions user supplied if Enable_Register_Optimization = FALSE ) that cover all required views.
		/// </summary>
		[DataMember]
		public IList<RegisterBlockDefinition> OptimizationBlocks { get; set; }

		/// <summary>
		/// A surrogate to resolve a type during deserialization
		/// </summary>
		public class AllowAllContractResolver : DataContractResolver
		{
			public override bool TryResolveType(System.Type dataContractType, System.Type declaredType, DataContractResolver knownTypeResolver, out XmlDictionaryString typeName, out XmlDictionaryString typeNamespace)
			{
				// Types the serializer already knows keep their normal names. Any other type is
				// written with its full name as the XML type name and its assembly's full name as
				// the namespace, which ResolveName joins back into an assembly-qualified name.
				if (!knownTypeResolver.TryResolveType(dataContractType, declaredType, null, out typeName, out typeNamespace))
				{
					XmlDictionary dictionary = new XmlDictionary();
					typeName = dictionary.Add(dataContractType.FullName);
					typeNamespace = dictionary.Add(dataContractType.Assembly.FullName);
				}

				// Returning true means no type is refused when writing.
				return true;
			}

			public override System.Type ResolveName(string typeName, string typeNamespace, System.Type declaredType, DataContractResolver knownTypeResolver)
			{
				System.Type known = knownTypeResolver.ResolveName(typeName, typeNamespace, declaredType, null);
				if (known != null)
					return known;

				// On load, a type found by name is accepted only from this program's assembly or
				// one that references it; otherwise null is returned and the serializer cannot
				// resolve the element.
				System.Type type = System.Type.GetType(typeName + ", " + typeNamespace);
				if (type != null && IsProgramAssembly(type.Assembly))
					return type;

				return null;
			}

			/// <summary>
			/// Gets whether the assembly is this program or is built against it
			/// </summary>
			private static bool IsProgramAssembly(Assembly assembly)
			{
				Assembly program = typeof(SaveFile).Assembly;
				if (assembly == program)
					return true;

				// Matches by simple assembly name only, not version or public key.
				string name = program.GetName().Name;
				foreach (AssemblyName reference in assembly.GetReferencedAssemblies())
				{
					if (reference.Name == name)
						return true;
				}

				return false;
			}
		}

		/// <summary>
		/// A static method to help save to a file
		/// </summary>
		/// <param name="filename">The path and name to the file to save</param>
		/// <param name="file">The save file to save</param>
		public static void Save(string filename, SaveFile file)
		{
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;

			// Open file for write
			using (XmlWriter w = XmlWriter.Create(filename, settings))
			{
				// int.MaxValue removes the object count limit. Load must use the same resolver so
				// that the written type names can be read back.
				DataContractSerializer s = new DataContractSerializer(typeof(SaveFile), null, int.MaxValue, false, false, null, new AllowAllContractResolver());
				s.WriteObject(w, file);
			}
		}

		/// <summary>
		/// A static method to help load from a filename
		/// </summary>
		/// <param name="filename">The path and name of the file to save</param>
		/// <returns>Returns a reference to a SaveFile object</returns>
		public static SaveFile Load(string filename)
		{
			// FileMode.Open throws if the file does not exist.
			using (FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read))
				return Load(stream);
		}

		/// <summary>
		/// A static method to help load from a stream
		/// </summary>
		/// <param name="stream">The stream to load from</param>
		/// <returns>Returns a reference to a SaveFile object</returns>
		public static SaveFile Load(Stream stream)
		{
			DataContractSerializer s = new DataContractSerializer(typeof(SaveFile), null, int.MaxValue, false, false, null, new AllowAllContractResolver());
			SaveFile file = (SaveFile)s.ReadObject(stream);

			return file;
		}
	}
}
