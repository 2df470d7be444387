using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using BeamForecasting2;
using BeamForecasting2.Smooth.Models;
using BeamForecasting2.Smooth;

namespace BeamForecasting2{
    public class BinarySerialization {
        public static byte[] Serialize(IModel model) {
            IFormatter formatter = new BinaryFormatter();
            using (MemoryStream stream = new MemoryStream()) {
                formatter.Serialize(stream, model);
                byte[] ret = stream.ToArray();
                stream.Close();
                return ret;
            }
        }

        public static IModel Deserialize(byte[] obj) {
            using (MemoryStream stream = new MemoryStream(obj)) {
                IFormatter formatter = new BinaryFormatter();
                var ret = formatter.Deserialize(stream) as IModel;
                return ret;
            }
        }
    }
}
