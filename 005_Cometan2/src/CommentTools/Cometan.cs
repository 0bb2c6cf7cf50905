/*
 * Gives callers one static entry point for the HimaUtl calls: fetching the update page, movie info
 * and group searches, downloading comments and posting one. Each method forwards its arguments and
 * returns the awaited result unchanged. The group search methods return an XmlDocument, and that
 * is the type hima_GetMovieId and hima_GetGroupIds read. Group entries are copied into this
 * class's own GroupId type, so callers never hold CommentTools.Himado.GroupId.
 */
using System;
using System.Threading.Tasks;
using HimaUtl = CommentTools.Himado.HimaUtl;

namespace CommentTools
{
    public static class Cometan
    {
        public static async Task<string> GetPlgPageAsync()
        {
            // The page address is fixed here, and the caller gets back the string that HimaUtl
            // returns.
            return await HimaUtl.GetCPPlgPage("http://updates.example/cp/cp_update.html");
        }

        public static async Task<string> hima_GetMovieInfoAsync(string MovieId)
        {
            return await HimaUtl.GetMovieInfoAsync(MovieId);
        }

        public static async Task<System.Xml.XmlDocument> hima_GetGroupFromMovieIdAsync(string MovieId)
        {
            return await HimaUtl.GroupSearchFromMovieIdAsync(MovieId);
        }

        public static async Task<System.Xml.XmlDocument> hima_GetGroupFromMovieNameAsync(string MovieName)
        {
            return await HimaUtl.GroupSearchFromMovieNameAsync(MovieName);
        }

        /// <summary>
        /// Copies the five string fields of a CommentTools.Himado.GroupId at construction. Later
        /// changes to the source object are not seen here.
        /// </summary>
        public class GroupId
        {
            public string id { get; set; }
            public string last_res { get; set; }
            public string rate { get; set; }
            public string source { get; set; }
            public string official { get; set; }

            public GroupId(CommentTools.Himado.GroupId hgrp)
            {
                this.id = hgrp.id;
                this.last_res = hgrp.last_res;
                this.rate = hgrp.rate;
                this.source = hgrp.source;
                this.official = hgrp.official;
            }
        }

        public static string hima_GetMovieId(System.Xml.XmlDocument GroupXml)
        {
            return HimaUtl.GetMovieId(GroupXml);
        }

        /// <summary>
        /// The result has the same length and order as the array HimaUtl returns, so index i wraps
        /// hgrps[i]. An empty array gives an empty array.
        /// </summary>
        public static GroupId[] hima_GetGroupIds(System.Xml.XmlDocument GroupXml)
        {
            CommentTools.Himado.GroupId[] hgrps = HimaUtl.GetGroupIds(GroupXml);
            GroupId[] grps = new GroupId[hgrps.Length];
            for (int index = 0; index < grps.Length; index++)
            {
                grps[index] = new GroupId(hgrps[index]);
            }
            return grps;
        }


        public static async Task<string> hima_GetCommentAsync(string[] groupIds, int[] last_res,
                                                              bool is20141205, int DownloadMax, bool nicoMode = false)
        {
            // The two-array download path is taken only when the flag is set and there are at
            // least two groups; a single group, or the flag off, falls back to the plain download,
            // which ignores last_res and takes nicoMode.
            if(is20141205 && groupIds.Length>=2)
              return await HimaUtl.GetCommentAsync2(groupIds, last_res, DownloadMax);
            else
              return await HimaUtl.GetCommentAsync(groupIds, DownloadMax, nicoMode);
        }

        /// <summary>
        /// Vpos is handed to HimaUtl as a long without any conversion from the int vpos2 form.
        /// </summary>
        public static async Task hima_PostCommentAsync(string MovieId, long Vpos, string Mail, string Comment)
        {
            await HimaUtl.PostCommentAsync(MovieId, Vpos, Mail, Comment);
        }
    } // class Cometan
}//namespace CommentTools
