/*
 * Holds one include: the name as written and its matched path.
 */
namespace Regenerate
{
    public class IncludeFile
    {
        public string FullPath = "";
        public string HeaderFile = "";
        

        public void Process()
        {

        }
    }
}
