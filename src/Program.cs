/*
 * Starts the game window as a single instance: a named system mutex taken at startup makes any
 * second launch close its handle and exit at once, and the first instance releases the mutex when
 * its window closes or throws.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace MSU
{
    internal static class Program
    {
        private const string MUTEX_NAME = "Minesweeper Unstoppable";

        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        private static void Main()
        {
            var mutex = new Mutex(true, MUTEX_NAME, out var createdNew);
            if (!createdNew)
            {
                mutex.Close();
                return;
            }

            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new GameForm());
            }
            catch (Exception)
            {
                // nop
            }
            finally
            {
                // Release runs only in the owning instance, because a second launch has already
                // returned before the try block.
                mutex.ReleaseMutex();
                mutex.Close();
            }
        }
    }
}
