// Stand-in for the ETS3 project objects: main groups, middle groups, group addresses and the links of communication objects.
namespace EIBA.Interop.EtecDOM
{
    public class ProjectClass : IProject
    {
        public ProjectClass()
        {
            MainGroups = new MainGroupsClass();
        }

        public IMainGroups MainGroups { get; }
    }

    public class MainGroupsClass : CollectionClass<MainGroupClass>, IMainGroups
    {
        public IMainGroup this[string query]
        {
            get { return Find(query); }
        }

        public IMainGroup Add(short address, string name)
        {
            MainGroupClass g = new MainGroupClass(address, name);
            Items.Add(g);
            return g;
        }
    }

    public class MainGroupClass : IMainGroup
    {
        internal MainGroupClass(short address, string name)
        {
            Address = address;
            Name = name;
            MiddleGroups = new MiddleGroupsClass(this);
        }

        public short Address { get; }
        public string Name { get; }
        public string Description { get; set; }
        public IMiddleGroups MiddleGroups { get; }
    }

    public class MiddleGroupsClass : CollectionClass<MiddleGroupClass>, IMiddleGroups
    {
        readonly MainGroupClass mainGroup;

        internal MiddleGroupsClass(MainGroupClass mainGroup)
        {
            this.mainGroup = mainGroup;
        }

        public IMiddleGroup this[string query]
        {
            get { return Find(query); }
        }

        public IMiddleGroup Add(short address, string name)
        {
            MiddleGroupClass g = new MiddleGroupClass(mainGroup, address, name);
            Items.Add(g);
            return g;
        }
    }

    public class MiddleGroupClass : IMiddleGroup
    {
        internal MiddleGroupClass(MainGroupClass mainGroup, short address, string name)
        {
            MainGroup = mainGroup;
            Address = address;
            Name = name;
            GroupAddresses = new GroupAddressesClass(this);
        }

        public MainGroupClass MainGroup { get; }
        public short Address { get; }
        public string Name { get; }
        public string Description { get; set; }
        public IGroupAddresses GroupAddresses { get; }
    }

    public class GroupAddressesClass : CollectionClass<GroupAddressClass>, IGroupAddresses
    {
        readonly MiddleGroupClass middleGroup;

        internal GroupAddressesClass(MiddleGroupClass middleGroup)
        {
            this.middleGroup = middleGroup;
        }

        public IGroupAddress this[string query]
        {
            get { return Find(query); }
        }

        public IGroupAddress Add(short address, string name)
        {
            GroupAddressClass g = new GroupAddressClass(middleGroup, address, name);
            Items.Add(g);
            return g;
        }
    }

    public class GroupAddressClass : IGroupAddress
    {
        readonly MiddleGroupClass middleGroup;

        internal GroupAddressClass(MiddleGroupClass middleGroup, short address, string name)
        {
            this.middleGroup = middleGroup;
            Address = address;
            Name = name;
        }

        public short Address { get; }
        public string Name { get; }
        public string Description { get; set; }

        // Unique in the project: the full three-level address.
        public string _Key
        {
            get { return middleGroup.MainGroup.Address + "/" + middleGroup.Address + "/" + Address; }
        }

        public IMiddleGroup Parent
        {
            get { return middleGroup; }
        }

        public IMainGroup Parent2
        {
            get { return middleGroup.MainGroup; }
        }
    }

    // Links of one communication object; indexed from 1, the first link added is the sending one.
    public class AssociationsClass : CollectionClass<AssociationClass>, IAssociations
    {
        public IAssociation this[int index]
        {
            get { return Items[index - 1]; }
        }

        public IAssociation Add(IGroupAddress groupAddress)
        {
            AssociationClass a = new AssociationClass(this, groupAddress);
            a.Send = Items.Count == 0;
            Items.Add(a);
            return a;
        }
    }

    public class AssociationClass : IAssociation
    {
        readonly AssociationsClass owner;

        internal AssociationClass(AssociationsClass owner, IGroupAddress groupAddress)
        {
            this.owner = owner;
            GroupAddress = groupAddress;
        }

        public IGroupAddress GroupAddress { get; }
        public bool Send { get; set; }

        // A link is known by the group address it links.
        public string _Key
        {
            get { return GroupAddress._Key; }
        }

        public void Delete()
        {
            owner.Items.Remove(this);
        }
    }
}
