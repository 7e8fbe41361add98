/*
 * A generic NodeCreator that builds a new T on each NewNode call.
 */
namespace FenvaLia
{
    public class TemplateNodeCreator<T> : NodeCreator where T : FightNode, new()
    {
        #region NodeCreator Members

        public FightNode NewNode()
        {
            return new T();
        }

        #endregion
    }
}
