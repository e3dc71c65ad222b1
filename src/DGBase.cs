/*
 * Abstract base for drop generators; its stream constructor and Serialize do nothing unless a
 * subclass overrides them.
 */
using System.Collections.Generic;
using System.IO;

public abstract class DGBase : IDropGenerator, ISerializable {
	public DGBase() {}
	public DGBase(MemoryStream ms) {}
	
	public abstract List<CountedItem> generateDrops( IDropDropper dropper, Player player );
	public virtual void Serialize( MemoryStream ms ) {
	}
}
