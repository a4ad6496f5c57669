/*
 * Records the outcome of each transferred item in a success, failed or skipped list, together with
 * an expected total, through one shared instance. Callers set TotalCount, add entries as items
 * finish, check IsContainsSuccess, and call ReleaseResultData to reset everything for the next
 * run.
 */
using System;
using System.Collections.Generic;

namespace GarviVo.Transfer.ResultData
{
    public  class ResultDataManager
    {
        private int _totalCount = 0;
        private List<ResultModel> _successCollection = new List<ResultModel>();
        private List<ResultModel> _FailedCollection = new List<ResultModel>();
        private List<ResultModel> _skipCollection = new List<ResultModel>();
        private static ResultDataManager _instence;
        public  int TotalCount
        {
            get { return _totalCount; }
            set 
            {                
                _totalCount = value;
            }
        }
    
        public List<ResultModel> SuccessCollection
        {
            get { return _successCollection; }
        }
        public List<ResultModel> FailedCollection
        {
            get { return _FailedCollection; }
        }
        public List<ResultModel> SkipCollection
        {
            get { return _skipCollection; }
        }
        /// <summary>
        /// Creates the instance on the first call and returns that same instance afterwards.
        /// </summary>
        public static ResultDataManager getInstence()
        {
            if (_instence == null)
            {
                _instence = new ResultDataManager();
                return _instence;
            }           
                return _instence;
        }
        public bool IsContainsSuccess
        {
            get { return CheckTransferSuccess(); }
        }
        public void AddSuccessToCollection(string SuccessSource)
        {
            ResultModel result = new ResultModel();
            result.ResultMessage = SuccessSource;
            // Default reason codes are "0" for success, "-1" for failure and "-2" for skip, unless
            // a reason is passed in.
            result.Reason = "0";
            SuccessCollection.Add(result);
        }
        public void AddFailedToCollection(string FailedSource)
        {
            ResultModel result = new ResultModel();
            result.ResultMessage = FailedSource;
            result.Reason = "-1";
            FailedCollection.Add(result);
        }
        public void AddFailedToCollection(string FailedSource,string Reason)
        {
            ResultModel result = new ResultModel();
            result.ResultMessage = FailedSource;
            result.Reason = Reason;
            FailedCollection.Add(result);
        }
        public void AddSkipToCollection(string SkipSource)
        {
            ResultModel result = new ResultModel();
            result.ResultMessage = SkipSource;
            result.Reason = "-2";
            SkipCollection.Add(result);
        }
        public void AddSkipToCollection(string SkipSource,string Reason)
        {
            ResultModel result = new ResultModel();
            result.ResultMessage = SkipSource;
            result.Reason = Reason;
            SkipCollection.Add(result);
        }
        /// <summary>
        /// Clears the existing lists in place, so any list reference taken earlier from a
        /// collection property also becomes empty.
        /// </summary>
        public  void ReleaseResultData()
        {
           
            TotalCount = 0;
            SuccessCollection.Clear();
            FailedCollection.Clear();
            SkipCollection.Clear();
            GC.Collect();
        }
        private bool CheckTransferSuccess()
        {
            // The success list is not counted; success is inferred from the total. For example, a
            // total of 10 with 3 skipped and 2 failed leaves 5, which gives true, while 10 skipped
            // or failed leaves 0, which gives false.
            int iSkipAndErrorCount = SkipCollection.Count+FailedCollection.Count;

            // A total of zero gives false even if successes were added.
            if (TotalCount == 0)
                return false;

          int iTransferedCount =  TotalCount - iSkipAndErrorCount;

          return iTransferedCount > 0;
            
        }
    }
}
