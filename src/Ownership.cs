namespace SOLRETOR
{
	/// <summary>
	/// Stores an owner locally. Inherit resolves through parent Ownership components, and the chain
	/// ends at the first owner that is not Inherit.
	/// </summary>
	public class Ownership : MonoBehaviourExtended, ILoadSave
	{
		public enum Owner
		{
			None,
			Inherit,
			
			// real owners

			Me,
			Enemy,
			Nobody, // not a real owner: PerFrameCache lookups take it as any owner
		}

		[UnityEngine.SerializeField] protected Owner owner;

		public bool GetIsOrphan()
		{
			// An orphan is set to Inherit but has no parent chain that resolves to an owner.
			return owner == Owner.Inherit && GetOwner() == Owner.None;
		}

		public Owner GetOwner()
		{
			// steal from father until we get a value we can use
			if(owner == Owner.Inherit)
			{
				Ownership parent = this.GetCachedComponentInParent<Ownership>();
				if(parent == null) return Owner.None; // nobody to copy from
				return parent.GetOwner();
			}

			// we have just what we needed
			return owner;
		}

		public void SetOwner(Owner owner)
		{
			this.owner = owner;
		}

		public static Owner GetOpposite(Owner o)
		{
			switch(o)
			{
				case Owner.Me: return Owner.Enemy;
				case Owner.Enemy: return Owner.Me;
				// None and Inherit are returned unchanged.
				default: return o;
			}
		}

		public void Save(ES2Writer w)
		{
			// The raw field is saved, so Inherit stays Inherit after load. It is stored as an int,
			// so the enum order must stay fixed for existing saves.
			w.Write((int)this.owner, "Ownership.owner");
		}

		public void Load(ES2Reader r)
		{
			this.owner = (Owner)r.Read<int>("Ownership.owner");
		}

		/// <summary>
		/// Nothing to link; ownership has no references to restore.
		/// </summary>
		public void Link()
		{
		}
	}
}
