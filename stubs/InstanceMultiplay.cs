// Stand-in for the GDF game framework (see README.md): an instance with a copy on every peer. The
// peer that makes it owns it (the master); the others receive its fields by name.
using System.Collections.Generic;
using GDF.Enums;

namespace GDF
{
	public abstract class InstanceMultiplay : Instance
	{
		public bool IsMaster { get; internal set; }
		public byte OwnerNetworkId { get; internal set; }

		protected InstanceMultiplay(uint id) : base(id) { }

		public abstract NetworkSynchronisationMode SynchonisationMode { get; }
		public abstract List<string> SynchronizedFields_continually { get; }
		public abstract List<string> SynchronizedFields_creation { get; }
		public abstract List<string> SynchronizedFields_destruction { get; }
		public abstract List<string> SynchronizedFields_update { get; }
		public abstract List<string> SynchronizedFields_slaveToMasterUpdate { get; }
		public abstract void NetworkValuesReceived(NetworkMessageType messageType, Instance buffer);

		internal override bool Master => IsMaster;
		RoomTCP network => Room as RoomTCP;

		public bool OwnerIsActive => network == null || network.OwnerIsActive(OwnerNetworkId);

		/// <summary>Sends the update fields, as they are now, to every other copy.</summary>
		public void SendUpdate(NetworkMessageTime time = NetworkMessageTime.now) =>
			network?.Send(this, Message.Update, SynchronizedFields_update);

		/// <summary>Sends the slaveToMaster fields, as they are now, to the owner's copy.</summary>
		public void SendSlaveToMasterUpdate(NetworkMessageTime time = NetworkMessageTime.now) =>
			network?.Send(this, Message.SlaveToMaster, SynchronizedFields_slaveToMasterUpdate);

		/// <summary>Removes this copy, and with sync every other copy too.</summary>
		public override void Destroy(bool sync)
		{
			RoomTCP sender = network;
			base.Destroy(sync);
			if (sync) sender?.SendDestroy(this);
		}

		internal override string Describe() =>
			GetType().Name + " " + Id + " owner " + OwnerNetworkId + (IsMaster ? " master " : " ") + Position;
	}
}
