/*
 * Task states; the zero default is Running, and Error is 9.
 */
namespace Galviren
{
    public enum TaskStatus
    {
         
        Running = 0,  
        Done = 1,
        Error = 9, 
    }
}
