/*
 * Declares three concrete kinds of CSMethodConstruct: constructor, destructor and method. Each
 * passes its arguments straight to the base constructor and adds nothing of its own, so the kind
 * is carried by the type alone. Their constructors are internal, so code outside this assembly
 * cannot create them.
 */
using System.Collections.Generic;

namespace Braverel.CSharp
{
    public class CSConstructor : CSMethodConstruct
    {
        internal CSConstructor(string fullName_, List<string> lines_, uint fileLine_, CSClass parent_, string arguments_)
            : base(fullName_, lines_, fileLine_, parent_, arguments_)
        {
        }
    }

    public class CSDestructor : CSMethodConstruct
    {
        internal CSDestructor(string fullName_, List<string> lines_, uint fileLine_, CSClass parent_, string arguments_)
            : base(fullName_, lines_, fileLine_, parent_, arguments_)
        {
        }
    }

    public class CSMethod : CSMethodConstruct
    {
        internal CSMethod(string fullName_, List<string> lines_, uint fileLine_, CSClass parent_, string arguments_)
            : base(fullName_, lines_, fileLine_, parent_, arguments_)
        {
        }
    }
}
