using System.Runtime.InteropServices;

namespace JalbeTia
{
    /// <summary>
    /// Interface for asynchronous answers
    /// </summary>
    [ComVisible(true)]
    [Guid("7E68E707-B0F1-4BF1-947B-4952CF7348E7")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IPOSManager
    {
        /// <summary>
        /// This method will be called after asynchronous method completion
        /// </summary>
        /// <param name="documentIdent">Identificator of task</param>
        /// <param name="givenTask">Given task</param>
        /// <param name="answerXml">Answer XML</param>
        void AsyncAnswerEvent(string documentIdent, string givenTask, string answerXml);
    }

    /// <summary>
    /// Interface for realisation of Progress window 
    /// </summary>
    [ComVisible(true)]
    [Guid("7E68E707-B0F1-4BF1-947B-4952CF7348E8")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IPOSManagerProgress
    {
        /// <summary>
        /// Signals that value in Progress bar was changed
        /// </summary>
        /// <param name="percentValue">Integer value form 0 to 100 to be displayed in Progress bar</param>
        /// <param name="textValue">Text in the same line</param>
        void ProgressValueChanged(int percentValue, string textValue);

        /// <summary>
        /// Signals that Progress bar was Started
        /// </summary>
        /// <param name="percentValue">Integer value form 0 to 100 to be displayed in Progress bar</param>
        /// <param name="textValue">Text in the same line</param>
        void ProgressStart(int percentValue, string textValue);
          
          /// <summary>
          /// Signals that Progress bar is Stopped
          /// </summary>
          /// <param name="percentValue">Integer value form 0 to 100 to be displayed in Progress bar</param>
          /// <param name="textValue">Text in the same line</param>
          void ProgressStop(int percentValue, string textValue);
  
          /// <summary>
          /// Signals that Progress bar changed to Marquee -infinite mode
          /// </summary>
          /// <param name="isInfinite">True to change to infinite mode</param>
          void ProgressInfiniteChanged(bool isInfinite);

          /// <summary>
          /// Adds string to Progress log
          /// </summary>
          /// <param name="newLog">Text string to be added</param>
          void ProgressLogAdd(string newLog);

          /// <summary>
          /// Request to stop the current running process
          /// </summary>
          bool ReadRequestToClose();
      }
  }
