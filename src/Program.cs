/*
 * Entry point that runs the COM server until its message loop ends.
 */
namespace IxsaTro {
    public class Program {

        public static void Main(string[] args) {

            ABBCOMServer.Instance.Run();
        }
    }
}
