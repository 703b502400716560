namespace Lib.Common
{
    /// <summary>
    /// 当前状态(同步通知返回给内网)
    /// </summary>
    public enum CnawAnswerTo
    {
        /// <summary>
        /// LDPL
        /// </summary>
        Ldpl =0,
        /// <summary>
        /// LIVE
        /// </summary>
        Live =1,
        /// <summary>
        /// PLAY
        /// </summary>
        Play =2,
        /// <summary>
        /// SOPL
        /// </summary>
        Sopl =3,
        /// <summary>
        /// PAUS
        /// </summary>
        Paus =4,
        /// <summary>
        /// SARC
        /// </summary>
        Sarc =5,
        /// <summary>
        /// SORC
        /// </summary>
        Sorc =6,
        /// <summary>
        /// NEXT
        /// </summary>
        Next = 7,
        /// <summary>
        /// SKIP
        /// </summary>
        Skip = 8,
        /// <summary>
        /// LDCP
        /// </summary>
        Ldcp = 9,
        /// <summary>
        /// LOOP
        /// </summary>
        Loop = 10,
        /// <summary>
        /// GGTC
        /// </summary>
        Ggtc=11,
        /// <summary>
        /// EOSD
        /// </summary>
        Eosd =12,
        /// <summary>
        /// JPPL
        /// </summary>
        Jppl =13,
    }
}
