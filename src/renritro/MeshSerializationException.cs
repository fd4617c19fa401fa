/*
 * Defines an exception for mesh serializer errors, whose three constructors pass message and inner
 * exception straight to Exception.
 */
using System;

namespace renritro
{
    /// <summary>
    /// Exception för MeshSerializer-fel
    /// </summary>
    public class MeshSerializationException : Exception
    {
        public MeshSerializationException() : base() { }
        public MeshSerializationException(string message) : base(message) { }
        public MeshSerializationException(string message, Exception inner) : base(message, inner) { }
    }
}
