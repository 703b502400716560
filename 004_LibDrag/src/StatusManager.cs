/*
 * Holds the current drag Status and an IsLinking flag. IsChangingOrder is true for either
 * ChangingOrder status, and CanScroll also accepts Idle.
 */
namespace Lib.Drag
{
    public class StatusManager
    {
        private Status _status = Status.Idle;

        public Status Status
        {
            get { return _status; }
            set { _status = value; }
        }

        public bool IsChangingOrder()
        {
            return Status == Status.ChangingOrder || Status == Status.ChangingOrderByInsert;
        }

        public bool CanScroll()
        {
            return Status == Status.ChangingOrder || Status == Status.ChangingOrderByInsert || Status == Status.Idle;
        }

        public void Clear()
        {
            // Only the status returns to Idle; IsLinking keeps its value.
            Status = Status.Idle;
        }

        /// <summary>
        /// 正在插入中
        /// </summary>
        private bool _isLinking = false;

        public bool IsLinking
        {
            get { return _isLinking; }
            set { _isLinking = value; }
        }

    }
}
