/*
 * Hands out one shared element per resolved symbol, so every reference to the same member or local
 * variable receives the same ISharedElement object. A unit description attached to that object is
 * therefore shared across those references. The key is the member or variable object taken from
 * the resolve result. Any other kind of resolve result gets no element.
 */
using System.Collections.Generic;
using ICSharpCode.NRefactory;
using ICSharpCode.NRefactory.CSharp;
using ICSharpCode.NRefactory.Semantics;
using ICSharpCode.NRefactory.TypeSystem;
using System.Diagnostics;

namespace ElnoRen.UnitsOfMeasure.Validator
{
    class SharedElementScope
    {
        /// <summary>
        /// Keys are IMember or IVariable objects, compared with their own equality.
        /// </summary>
        Dictionary<object, SharedElement> sharedElements = new Dictionary<object, SharedElement>();

        class SharedElement : ISharedElement
        {
            public IUnitDescription UnitDescription { get; set; }
        }

        /// <summary>
        /// isNew is true only on the call that creates the element, which lets the caller fill in
        /// its unit description once. Unsupported resolve results return null with isNew set to
        /// false.
        /// </summary>
        public ISharedElement GetSharedElement(ResolveResult resolveResult, out bool isNew)
        {
            Debug.Assert(resolveResult != null);

            object keyInternal = null;

            MemberResolveResult memberResolveResult = resolveResult as MemberResolveResult;
            if (memberResolveResult != null)
            {
                keyInternal = memberResolveResult.Member;
            }
            else
            {
                LocalResolveResult localResolveResult = resolveResult as LocalResolveResult;
                if (localResolveResult != null)
                {
                    keyInternal = localResolveResult.Variable;
                }
            }

            isNew = false;

            if (keyInternal == null)
            {
                return null;
            }

            SharedElement sharedElement;
            if (!sharedElements.TryGetValue(keyInternal, out sharedElement))
            {
                sharedElement = new SharedElement();
                sharedElements.Add(keyInternal, sharedElement);

                isNew = true;
            }
            return sharedElement;
        }
    }
}
