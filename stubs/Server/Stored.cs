// Part of the stand-in for the PELDEBEX server (see InMemoryServer.cs).
using System;
using PELDEBEX.ServerCluster.Object;

namespace Stubs.Server
{
    /// <summary>
    /// A company, contact or project as the stand-in server keeps it, with what the server knows
    /// beside the record itself.
    /// </summary>
    public class Stored<T>
    {
        public Stored(T data)
        {
            Data = data;
        }

        public T Data { get; set; }

        /// <summary>System for the record that stands for a user; SystemId then names that record.</summary>
        public UserEntityType UserEntityType { get; set; } = UserEntityType.Contact;

        public Guid SystemId { get; set; }

        public bool Disabled { get; set; }

        /// <summary>Stamp of the last change; a larger stamp is a later change.</summary>
        public long Modified { get; set; }
    }
}
