using System.Collections.Generic;

namespace Mirara.Business
{
    /// <summary>
    /// 码上放心三码合一标识
    /// </summary>
    public class BiaozhiBatch
    {
        /// <summary>
        /// Starts with an empty list so that code adding identifiers needs no null check.
        /// </summary>
        public BiaozhiBatch()
        {
            this.array = new List<Biaozhi>();
        }
        /// <summary>
        /// 批次申请标识的集合
        /// </summary>
        public List<Biaozhi> array { get; set; }
    }

    /// <summary>
    /// One identifier in a batch request. Its value list is not initialised, so it is null until
    /// assigned.
    /// </summary>
    public class Biaozhi
    {
        /// <summary>
        /// 标识句柄
        /// </summary>
        public string handle { get; set; }

        /// <summary>
        /// 使用的模板原型
        /// </summary>
        public string templateVersion { get; set; }

        /// <summary>
        /// 对应模板属性(N次),每一个对象对应模板的一个属性.值对象按模板定义组合(N条)
        /// </summary>
        public List<BiaozhiValueItem> value { get; set; }
    }

    /// <summary>
    /// Index and type follow the template definition the identifier uses.
    /// </summary>
    public class BiaozhiValueItem
    {
        /// <summary>
        ///4：可选值  5：非固定值
        /// </summary>
        public int index { get; set; }

        /// <summary>
        ///number：整型   date：日期   extensions：固定值或可选值   string：字符串
        /// </summary>
        public string type { get; set; }

        /// <summary>
        ///属性值  
        /// </summary>
        public BiaozhiValueItemData data { get; set; }
    }

    /// <summary>
    /// 三码合一标识属性值项
    /// </summary>
    public class BiaozhiValueItemData
    {

        //"format": "整型|浮点型|日期|可选值",
        public string format { get; set; }

        /// <summary>
        /// 属性值 
        /// </summary>
        public string value { get; set; }
    }

    /// <summary>
    /// 二接返回的信息
    /// </summary>
    public class ErJieResult
    {
        ///<summary>
        ///返回的信息
        ///</summary>
        public ErJieResultData data { get; set; }

        ///<summary>
        ///添加的返回值 -1添加错误，0添加成功
        ///</summary>
        public int resultStatus { get; set; }

        ///<summary>
        ///添加的返回错误信息  
        ///</summary>
        public string resultMessage { get; set; }
    }

    /// <summary>
    /// 二解返回的结果data里面的结果数据
    /// </summary>
    public class ErJieResultData
    {
        ///<summary>
        ///这个参数是返回二解查询的结果
        ///</summary>
        public string desc { get; set; }
    }

    /// <summary>
    /// 二解在新建用户店的时候需要填写的信息
    /// </summary>
    public class ErJiJIeDianUserApplicationInfo
    { 
        /// <summary>
        /// 二解接口地址
        /// </summary>
        public string ServiceUrl { get; set; }

        /// <summary>
        /// 二接公钥
        /// </summary>
        public string PubKey { get; set; }

        /// <summary>
        /// Login credentials for the resolution service, held as plain strings.
        /// </summary>
        public string User { get; set; }
        public string Pwd { get; set; }

        /// <summary>
        /// 平台分配的appKey
        /// </summary>
        public string AppKey { get; set; }

        /// <summary>
        /// 机构前缀
        /// </summary>
        public string EntPreCode { get; set; }

        /// <summary>
        /// Token交换获取的Token
        /// </summary>
        public string Token { get; set; }



    }


}
