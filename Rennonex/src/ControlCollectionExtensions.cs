using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System;

namespace Rennonex
{
    #region ControlCollectionExtensions

    /// <summary>
    /// Contains extensions for Control.Collection
    /// </summary>
    public static class ControlCollectionExtensions
    {
        #region Methods (5)

        // Public Methods (5) 

        /// <summary>
        /// This method will loop through all controls in the ControlCollection.
        /// </summary>
        /// <param name="controlCollection">An Instance of System.Windows.Forms.Control.ControlCollection</param>
        /// <param name="action">Action to perform on iteration</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ForEach(this Control.ControlCollection controlCollection, Action<Control> action)
        {
            // Count is read again on every pass, so an action that adds or removes controls shifts
            // the indices and can skip or repeat controls.
            for (int index = 0; index < controlCollection.Count; index++)
            {
                action(controlCollection[index]);
            }
        }
        /// <summary>
        /// This method will loop through all controls in the ControlCollection with the specified start and end points.
        /// </summary>
        /// <param name="controlCollection">An Instance of System.Windows.Forms.Control.ControlCollection</param>
        /// <param name="start">First index to perform action on</param>
        /// <param name="end">Last index to perform action on</param>
        /// <param name="step">Step that the for-loop will utilize</param>
        /// <param name="action">Action to perform on iteration</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void For(this Control.ControlCollection controlCollection, int start, int end, int step, Action<Control> action)
        {
            // End is exclusive and the index rises by step each pass. An index outside the
            // collection makes the indexer throw.
            for (int index = start; index < end; index += step)
            {
                action(controlCollection[index]);
            }
        }


        /// <summary>
        /// This method will loop through all controls in the ControlCollection with the specified start and end points.
        /// </summary>
        /// <param name="controlCollection">An Instance of System.Windows.Forms.Control.ControlCollection</param>
        /// <param name="start">First index to perform action on</param>
        /// <param name="end">Function that returns bool, usually in the format i >= controlCollection.Count</param>
        /// <param name="step">Step that the for-loop will utilize</param>
        /// <param name="action">Action to perform on iteration</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void For(this Control.ControlCollection controlCollection, int start, Func<int, bool> end, int step, Action<Control> action)
        {
            // The loop runs while end returns true for the current index. It stops on the first
            // false, so a predicate like i >= Count ends at once when start is below Count.
            for (int index = start; end(index); index += step)
            {
                action(controlCollection[index]);
            }
        }


        /// <summary>
        /// Loops through all controls in a specified ControlCollection and returns a list of 
        /// controls that fullfill the specified condition.
        /// </summary>
        /// <param name="controlCollection">Control.ControlCollection in which to loop through</param>
        /// <param name="condition">Condition which controls must meet in order to be added</param>
        /// <param name="searchAllChildren">Whether or not to recurse through all child ControlCollections</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<Control> Where(this Control.ControlCollection controlCollection, Func<Control, bool> condition, bool searchAllChildren)
        {
            // The result is built fresh on each call. Nested results are merged in depth-first
            // order, each parent directly before its own matches.
            var lstControls = new List<Control>();
            controlCollection.ForEach(ctrl =>
            {
                // With searchAllChildren the children of every control are examined, whether or
                // not the control itself meets the condition.
                if (condition(ctrl))
                {
                    lstControls.Add(ctrl);
                }
                if (searchAllChildren)
                {
                    lstControls.AddRange(ctrl.Controls.Where(condition, true));
                }
            });

            return lstControls;
        }


        /// <summary>
        /// Loops through all controls in a ControlCollection and finds controls that match the specified type.
        /// </summary>
        /// <param name="controlCollection">ControlCollection in which to search</param>
        /// <param name="type">Type in which to match</param>
        /// <param name="searchAllChildren">Whether or not to recursively search children of controls</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<Control> FindControlsByType(this Control.ControlCollection controlCollection, Type type, bool searchAllChildren)
        {
            var lstControls = new List<Control>();
            controlCollection.ForEach(ctrl =>
            {
                // This is an exact type match: a subclass of type does not match. As in Where,
                // the children of every control are searched.
                if (ctrl.GetType() == type)
                    lstControls.Add(ctrl);
                if (searchAllChildren)
                    lstControls.AddRange(ctrl.Controls.FindControlsByType(type, true));
            });

            return lstControls;

        }



        /// <summary>
        /// Returns a List<Control> instance from a specified ControlCollection.
        /// </summary>
        /// <param name="controlCollection">An instance of System.Windows.Forms.Control.ControlCollection</param>
        /// <param name="includeChildren">Parameter specifying whether or not to recursively loop through all Controls.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<Control> ToList(this Control.ControlCollection controlCollection, bool includeChildren)
        {
            var lstControls = new List<Control>();
            controlCollection.ForEach(ctrl =>
            {
                // The children are added before their parent, so every control comes after all of
                // its descendants. For example, a panel holding a button yields [button, panel].
                if (includeChildren)
                    lstControls.AddRange(ctrl.Controls.ToList(true));// do recurrsive addition

                //add the control to the list
                lstControls.Add(ctrl);
            });
            return lstControls;
        }
        #endregion Methods 
    }
    #endregion ControlCollectionExtensions
}
