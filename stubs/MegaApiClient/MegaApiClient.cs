// Stand-in for the MegaApiClient package, which no registry here serves. The MEGA service can't be
// reached from this machine, so every call fails as an unreachable service fails: with an exception.
// Only the members that LorsaRix.Update calls are here.
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;

namespace CG.Web.MegaApiClient
{
    public enum NodeType
    {
        File,
        Directory,
        Root
    }

    public interface INode
    {
        string Id { get; }
        string ParentId { get; }
        string Name { get; }
        NodeType Type { get; }
        long Size { get; }
        DateTime? ModificationDate { get; }
    }

    public class MegaApiClient
    {
        public void Login(string email, string password)
        {
            Unreachable();
        }

        public void LoginAnonymous()
        {
            Unreachable();
        }

        public void Logout()
        {
            Unreachable();
        }

        public IEnumerable<INode> GetNodes()
        {
            throw Unreachable();
        }

        public IEnumerable<INode> GetNodesFromLink(Uri uri)
        {
            throw Unreachable();
        }

        public INode GetNodeFromLink(Uri uri)
        {
            throw Unreachable();
        }

        public void DownloadFile(Uri uri, string outputFile)
        {
            Unreachable();
        }

        public void DownloadFile(INode node, string outputFile, CancellationToken? cancellationToken = null)
        {
            Unreachable();
        }

        private static Exception Unreachable()
        {
            throw new WebException("The MEGA service can't be reached.", WebExceptionStatus.ConnectFailure);
        }
    }
}
