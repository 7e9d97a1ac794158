using System; namespace RogueGolf.Core
{public interface IWorldHazard{bool Alive{get;}void Observe();void Stop();} public interface IActiveWorldEvent{string Id{get;}void Start(WorldEventController controller,double now);}}
