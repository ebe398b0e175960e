/*
 * Reports whether opening and closing parentheses occur equally often; order is not checked, so
 * ")(" counts -1 then 0 and passes.
 */
namespace DataCollection.Agent.Core.Common
{
    public class Helper
    {
        public static bool CheckParanthesis(string nameToCheck)
        {
            var result = true;
            var i = 0;
            foreach (var ch in nameToCheck)
            {
                if (ch == '(') { i++; }
                if (ch == ')') { i--; }
            }
            if (i != 0) result = false;

            return result;
        }
    }
}
