/*
 * Defines a work-item contract with a single parameterless Start method.
 */
namespace FunctionNano
{
    interface IWorkerItem
    {
        void Start();
    }
}
