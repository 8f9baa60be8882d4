// Stand-in for the registration code check. The check that tells a valid registration code from a
// false one is not part of these sources, so this stand-in refuses every code: the program runs as
// the demo.
namespace RegistrationCheck
{
    public static class RegistrationCodeCheck
    {
        /// <summary>
        /// Always false: no code is accepted.
        /// </summary>
        public static bool IsValid(string code)
        {
            return false;
        }
    }
}
