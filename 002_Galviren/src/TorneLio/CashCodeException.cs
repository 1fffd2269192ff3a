using Galviren.Classes;
namespace TorneLio
{
	/// <summary>
	 /// Исключение купюроприёмника CashCode (протокол CC Net)
	 /// </summary>
	public class CashCodeException : MessageException
	{
		/// <summary>
		 /// Код ошибки
		 /// </summary>
		public int Code
		{
			// The setter is public, so the code can be changed after the exception is created.
			get;
			set;
		}
		/// <summary>
		 /// Конструктор исключения
		 /// </summary>
		 /// <param name="message">Сообщение об ошибке</param>
		 /// <param name="code">Код ошибки</param>
		public CashCodeException(string message, int code) : base(message)
		{
			// Only the code is stored here; the message is passed on to the base exception.
			Code = code;
		}
	}
}
