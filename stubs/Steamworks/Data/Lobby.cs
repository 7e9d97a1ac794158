// Stand-in for Steam lobbies (Facepunch.Steamworks, Steamworks.Data.Lobby): plain replacement so RogueGolf runs without Steam; a lobby is a small text file that every process on this machine reads and writes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace Steamworks.Data
{
    public struct Lobby
    {
        public SteamId Id { get; internal set; }
        public Lobby(SteamId id) { Id = id; }

        /// <summary>Stand-in only: the folder holding the lobby files (ROGUEGOLF_LOBBY_DIR, else temp/roguegolf-lobbies).</summary>
        public static string Folder
        {
            get
            {
                var env = Environment.GetEnvironmentVariable("ROGUEGOLF_LOBBY_DIR");
                return string.IsNullOrEmpty(env) ? Path.Combine(Path.GetTempPath(), "roguegolf-lobbies") : env;
            }
        }

        /// <summary>Stand-in only: creates a private lobby owned by the signed-in player, who joins it.</summary>
        public static Lobby Create(int maxMembers = 8)
        {
            RequireUser();
            Directory.CreateDirectory(Folder);
            var rng = new Random(Guid.NewGuid().GetHashCode());
            ulong id; do id = 0x0186000000000000UL | (ulong)(uint)rng.Next() << 20 | (uint)rng.Next(1 << 20); while (File.Exists(FileOf(id)));
            var lobby = new Lobby(id);
            lobby.Update(s => { s.Owner = SteamClient.SteamId; s.Max = maxMembers; s.Mode = "Private"; s.Members[SteamClient.SteamId] = SteamClient.Name; }, create: true);
            return lobby;
        }

        /// <summary>Stand-in only: joins an existing lobby as the signed-in player; false when it is gone or full.</summary>
        public static bool TryJoin(SteamId id, out Lobby lobby)
        {
            RequireUser();
            lobby = new Lobby(id);
            if (!File.Exists(FileOf(id))) return false;
            bool joined = false;
            lobby.Update(s => { if (s.Members.ContainsKey(SteamClient.SteamId) || s.Members.Count < s.Max) { s.Members[SteamClient.SteamId] = SteamClient.Name; joined = true; } });
            return joined;
        }

        /// <summary>Leaves the lobby; the next member becomes owner, and the last one out deletes it.</summary>
        public void Leave()
        {
            if (!SteamClient.IsValid || !Exists) return;
            var me = SteamClient.SteamId.Value;
            Update(s =>
            {
                s.Members.Remove(me);
                foreach (var k in s.MemberData.Keys.Where(k => k.Id == me).ToArray()) s.MemberData.Remove(k);
                if (s.Owner == me && s.Members.Count > 0) s.Owner = s.Members.Keys.First();
            }, deleteWhenEmpty: true);
        }

        public bool Exists => File.Exists(FileOf(Id));
        /// <summary>
        /// The setter lets any process pass ownership to any current member, and ignores an id that
        /// is not a member. In Steam, only the current owner can pass ownership on.
        /// </summary>
        public Friend Owner { get => new Friend(Read().Owner); set { var id = value.Id.Value; Update(s => { if (s.Members.ContainsKey(id)) s.Owner = id; }); } }
        public bool IsOwnedBy(SteamId k) => Read().Owner == k.Value;
        public IEnumerable<Friend> Members => Read().Members.Keys.Select(k => new Friend(k)).ToArray();

        public string GetData(string key) => Read().Data.TryGetValue(key, out var v) ? v : "";
        /// <summary>
        /// This always returns true, whoever calls it, and any process can write the data. In
        /// Steam, only the lobby owner can set lobby data, and a refused call returns false.
        /// </summary>
        public bool SetData(string key, string value) { Update(s => s.Data[key] = value ?? ""); return true; }
        public bool DeleteData(string key) { bool had = false; Update(s => had = s.Data.Remove(key)); return had; }
        public IEnumerable<KeyValuePair<string, string>> Data => Read().Data.ToArray();

        public string GetMemberData(Friend member, string key) => Read().MemberData.TryGetValue((member.Id.Value, key), out var v) ? v : "";
        /// <summary>Sets a value on the signed-in player's own member entry.</summary>
        public void SetMemberData(string key, string value)
        {
            RequireUser(); var me = SteamClient.SteamId.Value;
            Update(s => { if (s.Members.ContainsKey(me)) s.MemberData[(me, key)] = value ?? ""; });
        }

        /// <summary>
        /// These three always return true, whoever calls them. In Steam, only the owner can change
        /// the lobby type, and a refused change returns false.
        /// </summary>
        public bool SetPublic() { Update(s => s.Mode = "Public"); return true; }
        public bool SetPrivate() { Update(s => s.Mode = "Private"); return true; }
        public bool SetFriendsOnly() { Update(s => s.Mode = "FriendsOnly"); return true; }
        /// <summary>Stand-in only: the visibility last set (Private, FriendsOnly, Public, Invisible).</summary>
        public string Mode => Read().Mode;

        public override string ToString() => Id.ToString();

        static void RequireUser() { if (!SteamClient.IsValid) throw new InvalidOperationException("SteamClient.Init was not called."); }
        static string FileOf(ulong id) => Path.Combine(Folder, id + ".lobby");

        sealed class State
        {
            public ulong Owner; public int Max = 8; public string Mode = "Private";
            public readonly Dictionary<ulong, string> Members = new Dictionary<ulong, string>();
            public readonly Dictionary<string, string> Data = new Dictionary<string, string>();
            public readonly Dictionary<(ulong Id, string Key), string> MemberData = new Dictionary<(ulong, string), string>();
        }

        // Readers never lock: a change is written to a temporary file and renamed over the lobby file, so a reader sees the
        // old or the new whole file. Changes are serialized by an exclusive lock on a side file.
        State Read()
        {
            var path = FileOf(Id);
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    using var f = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
                    return Parse(new StreamReader(f, Encoding.UTF8).ReadToEnd());
                }
                catch (FileNotFoundException) { return new State(); }
                catch (DirectoryNotFoundException) { return new State(); }
                catch (IOException) when (attempt < 400) { Thread.Sleep(5); }
                catch (UnauthorizedAccessException) when (attempt < 400) { Thread.Sleep(5); }
            }
        }

        void Update(Action<State> change, bool create = false, bool deleteWhenEmpty = false)
        {
            var path = FileOf(Id);
            if (!create && !File.Exists(path)) return; // a lobby that is gone takes no changes, as with Steam
            using var guard = Lock(path);
            if (guard == null) return;
            if (!create && !File.Exists(path)) { try { File.Delete(path + ".lock"); } catch (IOException) { } return; } // it went while we waited
            var state = create ? new State() : Read();
            change(state);
            RememberNames(state);
            if (deleteWhenEmpty && state.Members.Count == 0) { try { File.Delete(path); File.Delete(path + ".lock"); } catch (IOException) { } return; }
            var temp = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
            File.WriteAllText(temp, Format(state), Encoding.UTF8);
            for (int attempt = 0; ; attempt++)
            {
                try { if (create) File.Move(temp, path); else File.Replace(temp, path, null); return; }
                catch (IOException) when (!create && attempt < 400) { Thread.Sleep(5); }
                catch (UnauthorizedAccessException) when (attempt < 400) { Thread.Sleep(5); }
                catch { try { File.Delete(temp); } catch (IOException) { } throw; }
            }
        }

        static FileStream Lock(string path)
        {
            for (int attempt = 0; ; attempt++)
            {
                try { return new FileStream(path + ".lock", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None); }
                catch (DirectoryNotFoundException) { return null; }
                catch (IOException) when (attempt < 1000) { Thread.Sleep(2); }
                catch (UnauthorizedAccessException) when (attempt < 1000) { Thread.Sleep(2); }
            }
        }

        static void RememberNames(State s) { foreach (var m in s.Members) SteamClient.Names[m.Key] = m.Value; }

        // One record a line, fields separated by tabs: owner, max, mode, member <id> <name>, data <key> <value>, memberdata <id> <key> <value>.
        static string Format(State s)
        {
            var b = new StringBuilder();
            b.Append("owner\t").Append(s.Owner).Append('\n').Append("max\t").Append(s.Max).Append('\n').Append("mode\t").Append(s.Mode).Append('\n');
            foreach (var m in s.Members) b.Append("member\t").Append(m.Key).Append('\t').Append(Escape(m.Value)).Append('\n');
            foreach (var d in s.Data) b.Append("data\t").Append(Escape(d.Key)).Append('\t').Append(Escape(d.Value)).Append('\n');
            foreach (var d in s.MemberData) b.Append("memberdata\t").Append(d.Key.Id).Append('\t').Append(Escape(d.Key.Key)).Append('\t').Append(Escape(d.Value)).Append('\n');
            return b.ToString();
        }

        static State Parse(string text)
        {
            var s = new State();
            foreach (var line in text.Split('\n'))
            {
                var p = line.Split('\t');
                switch (p[0])
                {
                    case "owner": s.Owner = ulong.Parse(p[1]); break;
                    case "max": s.Max = int.Parse(p[1]); break;
                    case "mode": s.Mode = p[1]; break;
                    case "member": s.Members[ulong.Parse(p[1])] = Unescape(p[2]); break;
                    case "data": s.Data[Unescape(p[1])] = Unescape(p[2]); break;
                    case "memberdata": s.MemberData[(ulong.Parse(p[1]), Unescape(p[2]))] = Unescape(p[3]); break;
                }
            }
            RememberNames(s);
            return s;
        }

        static string Escape(string v) => v.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        static string Unescape(string v)
        {
            var b = new StringBuilder(v.Length);
            for (int i = 0; i < v.Length; i++)
            {
                if (v[i] != '\\' || i + 1 == v.Length) { b.Append(v[i]); continue; }
                var c = v[++i]; b.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
            }
            return b.ToString();
        }
    }
}
