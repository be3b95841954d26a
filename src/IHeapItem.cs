/// <summary>
/// Heap elements compare to each other and keep a settable int heap index.
/// </summary>
public interface IHeapItem<T> : System.IComparable<T>{
	int heapIndex { get; set; }
}
