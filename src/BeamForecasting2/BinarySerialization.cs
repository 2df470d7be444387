/*
 * Turns a trained model into bytes and back with BinaryFormatter. Serialize writes the whole
 * object graph. Deserialize reads it through the ModelTypes binder, so only the types that binder
 * admits are created. A result that is not an IModel comes back as null rather than as an
 * exception.
 */
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BeamForecasting2;
using BeamForecasting2.Smooth.Models;
using BeamForecasting2.Smooth;

namespace BeamForecasting2{
    public class BinarySerialization {
        public static byte[] Serialize(IModel model) {
            IFormatter formatter = new BinaryFormatter();
            using (MemoryStream stream = new MemoryStream()) {
                formatter.Serialize(stream, model);
                // ToArray copies the buffer before the stream is disposed, so the returned array
                // outlives the using block.
                byte[] ret = stream.ToArray();
                stream.Close();
                return ret;
            }
        }

        public static IModel Deserialize(byte[] obj) {
            using (MemoryStream stream = new MemoryStream(obj)) {
                IFormatter formatter = new BinaryFormatter { Binder = new ModelTypes() };
                var ret = formatter.Deserialize(stream) as IModel;
                return ret;
            }
        }

        /// <summary>Binds only the types a saved model holds: this library's own, the numerical
        /// library's, primitives and lists of them. Any other type in the bytes stops the load.</summary>
        class ModelTypes : SerializationBinder {
            public override Type BindToType(string assemblyName, string typeName) {
                // The assembly-qualified name lets Type.GetType load the type from the named
                // assembly. A name it cannot resolve gives null and is rejected below.
                Type type = Type.GetType(typeName + ", " + assemblyName);
                if (type == null || !IsModelType(type))
                    throw new SerializationException("Not a type of a saved model: " + typeName);
                return type;
            }

            static bool IsModelType(Type type) {
                if (type.IsGenericType)
                    return type.GetGenericTypeDefinition() == typeof(List<>) && type.GetGenericArguments().All(IsModelType);
                return type.IsPrimitive || type.Assembly == typeof(BinarySerialization).Assembly
                    || type.Assembly == typeof(Extreme.Mathematics.Vector).Assembly;
            }
        }
    }
}
