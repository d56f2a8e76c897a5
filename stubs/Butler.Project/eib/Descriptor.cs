// Stand-in for the Butler.Project.eib Descriptor used by RCEdit: the key and texts shared by devices, parameters and objects.
namespace Butler.Project.eib
{
    public class Descriptor
    {
        public string Key { get; set; }
        public string Name { get; set; }
        public string ShortName { get; set; }
        public string Description { get; set; }
        public string Comment { get; set; }
    }
}
