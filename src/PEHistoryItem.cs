using System;

namespace BriteNia.PronunciationEditor
{
    /// <summary>
    /// The types of operation that can be kept in the history
    /// </summary>
    enum PEHistoryItemType
    {
        UPDATE,
        DEL,
        NEW
    }

    /// <summary>
    /// Class <code>PEHistoryItem</code> represents the instances of operation
    /// that are to be kept track of by class <code>PEHistory</code>.
    /// Attributes include the operations' types, namely <code>New</code>,
    /// <code>Update</code> or <code>Del</code>, and the operations'
    /// argument(s).
    /// </summary>
    class PEHistoryItem
    {
        // The reference toward the core window that created this
        // item to call back to it when operation is undone.
        private PECore m_parent;

        // The type of the operation that this object stands for.
        private PEHistoryItemType m_type;

        // The word on which this operation was performed.
        private string m_word;

        // Internal pronunciation of the word before the operation.
        private string m_oldTranscription;

        // Internal pronunciation of the word after the operation.
        private string m_newTranscription;


        /// <summary>
        /// Constructor of class <code>PEHistoryItem</code>.
        /// Initializes its attributes to the variables given as
        /// the method's arguments.
        /// </summary>
        /// <param name="parent">
        /// The reference of PECore where operations are actually performed (OPTIONAL).
        /// </param>
        /// <param name="type">
        /// The operations' type.
        /// </param>
        /// <param name="word">
        /// the word is concerned.
        /// </param>
        /// <param name="oldTranscription">
        /// The word's pronunciation before the operation
        /// (when applicable).
        /// </param>
        /// <param name="newTranscription">
        /// The word's pronunciation after the operation
        /// (when applicable).
        /// </param>
        public PEHistoryItem(PECore parent, PEHistoryItemType type, string word,
                                    string oldTranscription, string newTranscription)
        {
            // Undo and Redo dereference the parent for every type. An item built without a parent
            // must never be undone or redone.
            m_parent = parent;
            m_type = type;
            m_word = word;
            m_oldTranscription = oldTranscription;
            m_newTranscription = newTranscription;
        }


        /// <value>
        /// This item's operation type.
        /// </value>
        public PEHistoryItemType Type
        {
            get { return m_type; }
        }

        /// <value>
        /// The word that is concerned by the operation represented by this item.
        /// </value>
        public string Word
        {
            get { return m_word; }
        }

        /// <value>
        /// The pronunciation of the operation's word before the operation, if applicable.
        /// </value>
        public string OldTranscription
        {
            get { return m_oldTranscription; }
        }

        /// <value>
        /// The pronunciation of the operation's word after the operation, if applicable.
        /// </value>
        public string NewTranscription
        {
            get { return m_newTranscription; }
        }


        /// <summary>
        /// Undo the operation linked to this instance of <code>PEHistoryItem</code>.
        /// </summary>
        /// <returns>
        /// A <code>PEError</code> describing in case of failure the
        /// error that occured.
        /// </returns>
        internal PEError Undo()
        {
            // An unknown type leaves this result untouched, so the call changes nothing and
            // reports success.
            PEError result = new PEError(PEErrorEnum.PE_NOERROR, "");
            switch (m_type)
            {
                // UPDATE and DEL undo the same way: writing the old transcription back either
                // restores the previous pronunciation or re-creates the deleted word. For example,
                // with word "cat", old "k@t" and new "kat", undoing writes "k@t" and redoing
                // writes "kat".
                case PEHistoryItemType.UPDATE:   // put back old pronunciation
                    result = m_parent.UpdateDictionary(m_word, m_oldTranscription);
                    break;
                case PEHistoryItemType.DEL:      // put back pronunciation
                    result = m_parent.UpdateDictionary(m_word, m_oldTranscription);
                    break;
                // For NEW only the added transcription is meaningful, so undo deletes the word by
                // the transcription it was added with.
                case PEHistoryItemType.NEW:      // remove word from dictionary.
                    result=m_parent.DeleteWord(m_word, m_newTranscription);
                    break;
            }
            return result;
        }


        /// <summary>
        /// Redo the operation linked to this instance of <code>PEHistoryItem</code>.
        /// </summary>
        /// <returns>
        /// A <code>PEError</code> describing in case of failure the
        /// error that occured.
        /// </returns>
        internal PEError Redo()
        {
            PEError result = new PEError(PEErrorEnum.PE_NOERROR, "");
            switch (m_type)
            {
                case PEHistoryItemType.UPDATE:   // reset new pronunciation
                    result = m_parent.UpdateDictionary(m_word, m_newTranscription);
                    break;
                // A deletion is redone using the transcription the word had when it was removed.
                // The new transcription is not used for DEL.
                case PEHistoryItemType.DEL:      // remove word from dictionary
                    result=m_parent.DeleteWord(m_word, m_oldTranscription);
                    break;
                // Redoing NEW is the same call as redoing UPDATE: both write m_newTranscription.
                case PEHistoryItemType.NEW:      // re-add word to dictionary.
                    result = m_parent.UpdateDictionary(m_word, m_newTranscription);
                    break;
            }
            return result;
        }
    }
}
