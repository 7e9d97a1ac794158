using System; using System.Collections.Generic; using System.Linq; using System.Globalization;
namespace RogueGolf.Core {public enum StackPolicy{Unique} }
