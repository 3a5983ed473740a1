namespace BelviLia
{
    /// <summary>
    /// This is one named value within an MIRINIAEnumGroup. Value is its position in the group's list.
    /// </summary>
    public class MIRINIAEnum
    {
        public int Value;
        public string Name;
        public string Description;
        public MIRINIAEnumGroup Group;
        public MIRINIAEnum(MIRINIAEnumGroup group, string name, string desc, int val)
        {
            this.Value = val;
            this.Name = name;
            this.Description = desc;
            this.Group = group;
        }
        /// <summary>
        /// Gets the qualified enum item name for use in item rules.
        /// </summary>
        public string Identifier
        {
            // For example, group "Tank" with name "Full" gives "eTankFull".
            get
            {
                return string.Format("e{0}{1}", this.Group.GroupName, this.Name);
            }
        }
        /// <summary>
        /// Gets a display name for this enum item
        /// </summary>
        public string DisplayName {
            get {
                // This falls back to Name when there is no description. An empty description is
                // still returned as it is.
                if (this.Description == null) {
                    return this.Name;
                }
                return this.Description;
            }
        }
    }
}
