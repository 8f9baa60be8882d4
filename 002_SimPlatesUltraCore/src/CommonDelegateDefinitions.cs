/*
 * Declares two delegate types: one for a parameterless void method and one, generic, taking one
 * argument.
 */
namespace SimPlatesUltra.Core
{
    public class CommonDelegateDefinitions
    {
        public delegate void MethodWithoutParametersDelegate();

        public delegate void MethodWithParameterDelegate< T >( T parameter );
    }
}
