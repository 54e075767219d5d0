// Stand-in for the SilverlightSerializer library that the phone app compiled into its own namespace; no
// registry serves it. Its own format: a first line naming the stored object's type as Type.GetType reads
// it (assembly-qualified, such as "BAMAgent.BAMSettings, BAMAgent"), then that object as XmlSerializer
// writes it. What it can't read throws.
using System;
using System.IO;
using System.Xml.Serialization;

namespace BAMAgent
{
	public static class SilverlightSerializer
	{
		public static object Deserialize(Stream inputStream, object instance)
		{
			StreamReader Reader = new StreamReader(inputStream);
			Type StoredType = Type.GetType(Reader.ReadLine(), true);
			return new XmlSerializer(StoredType).Deserialize(Reader);
		}
	}
}
