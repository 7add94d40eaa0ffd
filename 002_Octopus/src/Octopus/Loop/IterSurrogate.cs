/*
 * Pairs a surrogate parameter with an IterSurrogateLayout built at construction; the Layout setter
 * casts, so assigning any other layout type throws InvalidCastException.
 */
namespace Octopus.Loop
{
    public class IterSurrogate : IteratorObject
    {
        protected SurrogateParameter parameter;
        protected IterSurrogateLayout layout;

        public IterSurrogate(SurrogateParameter param)
        {
            parameter = param;
            createLayout();
        }

        public SurrogateParameter Parameter
        {
            get { return parameter; }
        }

        public void createLayout()
        {
            layout = new IterSurrogateLayout(this);
        }

        public IteratorObjectLayout Layout
        {
            get { return layout; }
            set { layout = (IterSurrogateLayout)value; }
        }
    }
}
