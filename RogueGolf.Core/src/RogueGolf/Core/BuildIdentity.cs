/*
 * Derives a fixed-length build fingerprint: Compute hashes a tagged record of version, feature
 * flags and both assembly images with SHA-256 and keeps the first 16 bytes as 32 lowercase hex
 * digits, and Valid accepts exactly that shape.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace RogueGolf.Core
{
    public static class BuildIdentity
    {
        // The identity covers both assembly images, so any edit to either
        // changes it.
        public static string Compute(string version, byte[] core, byte[] plugin, int optionalFeatures)
        {
            if (string.IsNullOrEmpty(version) || core == null || core.Length == 0 || plugin == null || plugin.Length == 0)
                throw new ArgumentException("Build identity requires both assembly images");
            using (var stream = new MemoryStream())
            {
                using (var writer = new BinaryWriter(stream, Encoding.UTF8, true))
                {
                    writer.Write("RogueGolf/build/1"); writer.Write(version); writer.Write(optionalFeatures);
                    // Each image is preceded by its length, so moving bytes between core and
                    // plugin changes the hashed record; BinaryWriter length-prefixes the strings
                    // by itself.
                    writer.Write(core.Length); writer.Write(core);
                    writer.Write(plugin.Length); writer.Write(plugin);
                }
                using (var digest = SHA256.Create()) return BitConverter.ToString(digest.ComputeHash(stream.ToArray()), 0, 16).Replace("-", "").ToLowerInvariant();
            }
        }
        public static bool Valid(string value)
        {
            if (value == null || value.Length != 32) return false;
            foreach (var c in value) if (!((c >= '0' && c <= '9') || (c >= 'a' && c <= 'f'))) return false;
            return true;
        }
    }
}
