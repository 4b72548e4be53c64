using System.Collections.Generic;        // for Stack<> class.


namespace BriteNia.PronunciationEditor
{
    /// <summary>
    /// Class <code>PEHistory</code> implements the concept of undo-redo stack
    /// that can either be expanded by adding operations, undone or redone by
    /// the user. Each operation will be represented by an instance of the 
    /// <code>PEHistoryItem</code> class.
    /// </summary>
    class PEHistory
    {
        // stack for the undo operations
        private Stack<PEHistoryItem> m_undoList;
        
        // stack for the operation that have been undone
        private Stack<PEHistoryItem> m_redoList;

        // set while an operation is being undone or redone, so that the
        // operations it triggers are not recorded
        private bool isUndoing;


        /// <summary>
        /// Initializes the undo- and redo- stack of class <code>PEHistory</code>.
        /// </summary>
        public PEHistory()
        {
            m_undoList = new Stack<PEHistoryItem>();
            m_redoList = new Stack<PEHistoryItem>();
        }


        /// <summary>
        /// Answers the question "can an operation be undone" by testing whether
        /// the underlying undo-stack is empty or not.
        /// </summary>
        public bool CanUndo()
        {
            return m_undoList.Count != 0;
        }


        /// <summary>
        /// Answers the question "can an operation be redone" by testing whether
        /// the underlying redo-stack is empty or not.
        /// </summary>
        public bool CanRedo()
        {
            return m_redoList.Count != 0;
        }


        /// <summary>
        /// Removes every operation from the history, both undo- and redo- stack.
        /// </summary>
        public void Empty()
        {
            m_undoList.Clear();
            m_redoList.Clear();
        }


        /// <summary>
        /// Undo the most recent item still uncancelled among the operations
        /// stored within the class instance attributes.
        /// </summary>
        /// <returns>
        /// A <code>PEError</code> describing in case of failure the
        /// error that occured.
        /// </returns>
        public PEError Undo()
        {
            if (!CanUndo())
            {
                // Undoing an empty history does nothing and reports success, so callers need not
                // call CanUndo first.
                return new PEError(PEErrorEnum.PE_NOERROR, "");
            }

            // The flag is raised before item.Undo() runs. Any AddOperation made while that undo
            // calls back into the core then returns without pushing, so the reverse edit is not
            // recorded and does not clear the redo stack.
            isUndoing = true;
            PEHistoryItem item = m_undoList.Pop();
            PEError result = item.Undo();
            // The item moves to the redo stack even when its Undo returned an error.
            m_redoList.Push(item);
            isUndoing = false;
            return result;
        }


        /// <summary>
        /// Redo the most recent item still uncancelled among the operations
        /// stored within the class instance attributes.
        /// </summary>
        /// <returns>
        /// A <code>PEError</code> describing the result of the
        /// operation.
        /// </returns>
        public PEError Redo()
        {

            if (!CanRedo())
            {
                return new PEError(PEErrorEnum.PE_NOERROR, "");
            }
            // As in Undo, the flag keeps the redo's own AddOperation from clearing the redo stack,
            // and the item moves back to the undo stack even when its Redo returned an error.
            isUndoing = true;
            PEHistoryItem item = m_redoList.Pop();
            PEError result = item.Redo();
            m_undoList.Push(item);
            isUndoing = false;
            return result;
        }


        /// <summary>
        /// Adds a new item at the top of the undo-stack, making it
        /// the item to be undone first when calling <code>undo()</code>.
        /// Nothing is added while an undo or a redo is in progress.
        /// </summary>
        /// <param name="itemToAdd">
        /// The instance of class <code>PEHistoryItem</code> to be added.
        /// </param>
        public void AddOperation(PEHistoryItem itemToAdd)
        {
                if (isUndoing)
                {
                    return;
                }
                m_undoList.Push(itemToAdd);
                // A new operation replaces the undone branch, so everything that could have been
                // redone is dropped.
                m_redoList.Clear();
        }
    }
}
