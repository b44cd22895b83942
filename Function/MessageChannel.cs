using System;

namespace QUALERIO.Function
{
    /// <summary>
    /// Carries the engine's questions to whoever shows them (the main window) and the answer back.
    /// </summary>
    public static class MessageChannel
    {
        #region Types

        /// <summary>Icon shown beside a question.</summary>
        public enum EIcon
        {
            /// <summary>No icon.</summary>
            None,
            /// <summary>Information.</summary>
            Information,
            /// <summary>A question.</summary>
            Question,
            /// <summary>A warning.</summary>
            Warning,
            /// <summary>An error.</summary>
            Error
        }

        /// <summary>A question with up to three buttons; each button answers with its result text.</summary>
        public class QuestionParameter
        {
            /// <summary>Title of the question.</summary>
            public string Caption { get; set; }
            /// <summary>Text of the question.</summary>
            public string MessageText { get; set; }
            /// <summary>Text of the left button; empty hides it.</summary>
            public string ButtonLeftText { get; set; }
            /// <summary>Text of the middle button; empty hides it.</summary>
            public string ButtonMiddleText { get; set; }
            /// <summary>Text of the right button; empty hides it.</summary>
            public string ButtonRightText { get; set; }
            /// <summary>Answer of the left button.</summary>
            public string ButtonLeftResult { get; set; }
            /// <summary>Answer of the middle button.</summary>
            public string ButtonMiddleResult { get; set; }
            /// <summary>Answer of the right button.</summary>
            public string ButtonRightResult { get; set; }
            /// <summary>Icon shown beside the question.</summary>
            public EIcon MessageIcon { get; set; }
            /// <summary>Answer when the question is closed without a button.</summary>
            public string DefaultDialogResult { get; set; }
        }

        /// <summary>Arguments of <see cref="QuestionEvent"/>.</summary>
        public class QuestionEventArgs : EventArgs
        {
            /// <summary>Creates the arguments for a question.</summary>
            public QuestionEventArgs(QuestionParameter questionParameters)
            {
                this.QuestionParameters = questionParameters;
            }

            /// <summary>The question.</summary>
            public QuestionParameter QuestionParameters { get; }
        }

        #endregion

        #region Members

        /// <summary>Raised for every question; the handler shows it and sets <see cref="PressedButtonResult"/>.</summary>
        public static event EventHandler<QuestionEventArgs> QuestionEvent;

        /// <summary>The answer to the last question.</summary>
        public static string PressedButtonResult { get; set; }

        /// <summary>
        /// Raises <see cref="QuestionEvent"/> and returns the answer; the default answer when
        /// nobody shows the question.
        /// </summary>
        public static string Ask(QuestionParameter question)
        {
            PressedButtonResult = question.DefaultDialogResult;
            QuestionEvent?.Invoke(null, new QuestionEventArgs(question));
            return PressedButtonResult;
        }

        #endregion
    }
}
