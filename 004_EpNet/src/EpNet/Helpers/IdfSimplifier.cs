/*
 * Merges objects in an IdfReader that the parameter comparer treats as equal, keeping the first of
 * each group. The public overloads turn their arguments into a list of source classes and an
 * optional list of target classes. For each group of duplicates, field values naming a duplicate
 * are rewritten to the kept object's name, and then the duplicates are removed. Grouping relies on
 * ParameterComparer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace EpNet.Helpers {
    [EqualityMember]
    public static class IdfSimplifier {
        /// <summary>
        /// remove duplicate object from <see cref="IdfReader"/>
        /// </summary>
        /// <param name="idf">object for simplification</param>
        /// <param name="sourceClasses">source object class for remove</param>
        /// <param name="targetClasses">target object class for remove</param>
        /// <param name="fieldFilterFunction">function for filter fields remap</param>
        /// <remarks>default name for duplicate object is first object name</remarks>
        public static void RemoveDuplicates(this IdfReader idf, IEnumerable<string> sourceClasses, IEnumerable<string> targetClasses = null, Func<Field, bool> fieldFilterFunction = null ) {
            foreach (var mClass in sourceClasses) {
                var mData = idf[mClass];
                // A class with zero or one object cannot hold duplicates, so it is skipped.
                if (mData.Count > 1) {
                    RemoveDuplicates(mData, targetClasses, idf, fieldFilterFunction);
                }
            }
        }

        public static void RemoveDuplicates (this IdfReader idf, IEnumerable<string> sourceClasses, Func<Field, bool> fieldFilterFunction = null) {
            RemoveDuplicates(idf, sourceClasses, null, fieldFilterFunction);
        }

        public static void RemoveDuplicates (this IdfReader idf, string sourceClass, string targetClass, Func<Field, bool> fieldFilterFunction = null) {
            RemoveDuplicates(idf, new[] { sourceClass }, new[] { targetClass }, fieldFilterFunction);
        }

        public static void RemoveDuplicates(this IdfReader idf, string sourceClass, Func<Field, bool> fieldFilterFunction = null) {
            RemoveDuplicates(idf, new[] { sourceClass }, fieldFilterFunction);
        }

        private static void RemoveDuplicates(List<IdfObject> source, IEnumerable<string> targetClasses, IdfReader idf, Func<Field, bool> fieldFilterFunction) {
            // A null targetClasses means references are rewritten in every object of idf.
            var subset = targetClasses != null ? idf.Where(a => targetClasses.Contains(a.IdfClass)) : idf;
            foreach (var mGroup in source.GroupBy(a => a, new ParameterComparer())) {
                // Aliases are every name after the first in the group, compared
                // case-insensitively. For names "A", "b", "C", the aliases are {b, C}, and a field
                // holding "B" becomes "A". A group of one yields an empty set and changes nothing.
                var aliasNames = new HashSet<string>(mGroup.Select(a => a.Name).Skip(1), StringComparer.OrdinalIgnoreCase);
                var defaultName = mGroup.First().Name;
                foreach (var mObj in subset) {
                    foreach (var field in mObj) {
                        if (aliasNames.Contains(field.Value)) {
                            // A filter that returns false leaves that field's reference unchanged.
                            if (fieldFilterFunction == null || fieldFilterFunction(field)) {
                                field.Value = defaultName;
                            }
                        }
                    }
                }
                // ToList gathers the matches before any removal, so removing objects does not
                // disturb the walk over source.
                foreach (var toRemove in source.Where(a => aliasNames.Contains(a.Name)).ToList()) {
                    idf.Remove(toRemove);
                }
            }
        }
    }

    public class ParameterComparer : IEqualityComparer<IdfObject> {
        [EqualityMember]
        public bool Equals(IdfObject x, IdfObject y) {
            return x.EqualsParameters(y);
        }

        [EqualityMember]
        public int GetHashCode(IdfObject obj) {
            int retVal = 17;
            retVal = retVal* 23 + (obj.IdfClass != null ? obj.IdfClass.GetHashCode() : 0);
            if (obj.Fields != null) {
                // The hash combines the class with each field after the first.
                foreach (var field in obj.Fields.Skip(1)) {
                    retVal = retVal * 23 + (field != null ? field.GetHashCode() : 0);
                }
            }
            return retVal;
        }
    }
}
