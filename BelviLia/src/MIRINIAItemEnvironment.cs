/*
 * Extends the item set with job-detail strings and a dirty flag. PutItem and PutBlockItem store
 * the item through the base set, point the item's Environment at this instance, then mark the
 * environment dirty. Input and output puts are not overridden, so they change neither. Local is
 * always true.
 */
using System;

namespace BelviLia
{
	public class MIRINIAItemEnvironment : MIRINIAItemSet, MIRINIAItemSource
	{
		public string SalesOrder = "";
		public string JobName = "";
		public string Company = "";
		public string ContactName = "";
		public string ContactPhone = "";
		public string Date = "";
        
        private MIRINIAItemDef itemDef;
        public MIRINIAItemDef ItemDef { get { return this.itemDef; } }


        private bool dirty = false;
        public bool Dirty {
            get { return dirty; }
            set { dirty = value; }
        }
        public bool Local
        {
            get { return true; }
        }
        
        public MIRINIAItemEnvironment(MIRINIAItemDef itemdef)
        {
            this.itemDef = itemdef;
        }
        
        
        /// <summary>
        /// Record all changes to the environment.
        /// </summary>
        /// <param name="item"></param>
        public override void PutItem(MIRINIAItem item)
        {
            // The base put runs first, so if it throws (null name) the item is not attached and
            // dirty stays unchanged.
            base.PutItem(item);
            item.Environment = this;
            dirty = true;
        }
        
        public override void PutBlockItem(Block item)
        {
            base.PutBlockItem(item);
            item.Environment = this;
            dirty = true;
        }
    }
}
