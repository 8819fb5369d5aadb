using UnityEngine;

/// <summary>
/// Between BeginBatch and EndBatch, AddItem only appends the item and parents it under "Mover" (so GetItem and
/// "Mover/..." lookups work at once); the layout runs once, at the EndBatch that closes the batch.
/// </summary>
public class BatchInsertUIScrollList : UIScrollListExtended
{
	private int _batchDepth;

	public void BeginBatch()
	{
		_batchDepth++;
	}

	/// <summary>Measures, positions and clips every item once the outermost batch ends.</summary>
	public void EndBatch()
	{
		if (_batchDepth > 0 && --_batchDepth == 0)
			RepositionItems();
	}

	public override void InsertItem(IUIListObject item, int position)
	{
		if (_batchDepth > 0)
			AttachItem(item, position);
		else
			base.InsertItem(item, position);
	}
}
