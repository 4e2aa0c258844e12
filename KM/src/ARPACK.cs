/*
 * Computes the leading eigenvalues and eigenvectors of a square covariance matrix by driving the
 * native ARPACK symmetric solver through its reverse-communication interface. Eig calls dsaupd_ in
 * a loop, and whenever the solver asks for a product it multiplies the covariance by the vector
 * the solver points to and writes the result back into the solver's workspace. After the loop,
 * dseupd_ extracts the values and vectors from that same workspace, so the arrays and scalars must
 * reach it unchanged. A ManualResetEvent is polled so the caller can cancel.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace TaldeRo.RelevanceFeedback
{
    class ARPACK
    {
        [DllImport("arpack.dll")]
        private static extern int dsaupd_(
                ref int ido,
                char[] bmat,
                ref int n,
                char[] which,
                ref int nev,
                ref double tol,
                double[] resid,
                ref int ncv,
                double[] v,
                ref int ldv,
                int[] iparam,
                int[] ipntr, 
                double[] workd,
                double[] workl, 
                ref int lworkl,
                ref int info);

        [DllImport("arpack.dll")]
        private static extern void dseupd_(
                ref int rvec,
                char[] all,
                int[] select,
                double[] d,
                double[] v,
                ref int ldv,
                out double sigma,
                char[] bmat,
                ref int n,
                char[] which,
                ref int nev,
                ref double tol,
                double[] resid,
                ref int ncv,
                double[] v2,
                ref int ldv2,
                int[] iparam,
                int[] ipntr,
                double[] workd,
                double[] workl,
                ref int lworkl,
                out int info);

        /// <summary>
        /// Returns true with numberOfVectors eigenvalues in one column and the matching
        /// eigenvectors one per column. On a solver error or when stopEvent is set it returns false
        /// and leaves both outputs null. Only Rows is read, so the covariance is treated as n by n.
        /// </summary>
        public static bool Eig(MatrixF covariance, int numberOfVectors, out MatrixF eigenvectors, out MatrixF eigenvalues, ManualResetEvent stopEvent)
        {
            eigenvectors = null;
            eigenvalues = null;

            int n = covariance.Rows;
            int ido = 0;
            string bmat = "I";
            string which = "LM";
            double tol = 0.0;
            int ncv;
            int ldv;

            // Uses four times the requested count as Lanczos vectors, capped at n; for example, 5
            // vectors of a 12-row matrix give 20, which is cut to 12.
            ncv = 4 * numberOfVectors;
            if (ncv > n)
            {
                ncv = n;
            }

            ldv = n;
            double[] v = new double[ldv * ncv];
            double[] workd = new double[3 * n];
            double[] d = new double[n];
            double[] workl = new double[ncv * (ncv + 8)];
            int lworkl = ncv * (ncv + 8);
            int[] iparam = new int[11];
            int[] ipntr = new int[11];

            // Lets ARPACK choose exact shifts itself.
            iparam[0] = 1;

            // Caps the restart iterations at three times the dimension.
            iparam[2] = 0 + 3 * n;

            // 1 because we are using the standard problem
            iparam[6] = 1;

            double[] resid = new double[n];

            int info = 0;
            int iter = 0;
            while (true)
            {
                dsaupd_(ref ido, bmat.ToCharArray(), ref n, which.ToCharArray(), ref numberOfVectors, ref tol, resid, ref ncv, v, ref ldv, iparam, ipntr, workd, workl, ref lworkl, ref info);

                // Any ido other than 1 or -1 means the solver has stopped, and info tells success
                // from failure.
                if ((ido != 1 && ido != -1))
                {
                    break;
                }

                for (uint i = 0; i < n; i++)
                {
                    d[i] = 0;
                    for (uint j = 0; j < n; j++)
                    {
                        // ipntr holds 1-based Fortran offsets, hence the -1; d is only scratch
                        // here before being copied into the output slot.
                        d[i] = d[i] + covariance.Data[i, j] * workd[ipntr[0] - 1 + j];
                    }
                }
                for (uint i = 0; i < n; i++)
                {
                    workd[ipntr[1] - 1 + i] = d[i];
                }

                if (stopEvent.WaitOne(0, false))
                {
                    return false;
                }

                iter++;
            }

            if (info < 0)
            {
                System.Console.Out.WriteLine("dsaupd error " + info);
                return false;
            }

            int[] select = new int[ncv];
            double[] dr = new double[2 * ncv];

            double sigma;
            int rvec = 1;
            dseupd_(
                ref rvec,
                "All".ToCharArray(),
                select,
                dr,
                v,
                ref ldv,
                out sigma,
                bmat.ToCharArray(),
                ref n,
                which.ToCharArray(),
                ref numberOfVectors,
                ref tol,
                resid,
                ref ncv,
                v,
                ref ldv,
                iparam,
                ipntr,
                workd,
                workl,
                ref lworkl,
                out info);
            if (info != 0)
            {
                System.Console.Out.WriteLine("dseupd error " + info);
                return false;
            }

            if (stopEvent.WaitOne(0, false))
            {
                return false;
            }

            eigenvalues = new MatrixF(numberOfVectors, 1);
            eigenvectors = new MatrixF(n, numberOfVectors);
            for (uint i = 0; i < numberOfVectors; i++)
            {
                eigenvalues.Data[i, 0] = (float)dr[i];

                for (uint j = 0; j < n; j++)
                {
                    // v is column-major with leading dimension n, so eigenvector i starts at
                    // v[i*n].
                    eigenvectors.Data[j, i] = (float)v[i * n + j];
                }
            }

            return true;
        }
    }
}
