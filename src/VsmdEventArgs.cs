using System;

namespace VSMD
{
    /// <summary>
    /// 驱动器处理流程中出现的错误的基础类
    /// </summary>
    class VsmdEventArgs : EventArgs
    {

        /// <summary>
        /// 打开串口资源失败
        /// </summary>
        public const int ERR_OPEN_SERIAL_PORT = 0x01;
        /// <summary>
        /// 关闭串口资源失败
        /// </summary>
        public const int ERR_CLOSE_SERIAL_PORT = 0x02;
        /// <summary>
        /// 驱动器指令出错(旧的驱动器程序，有些配置不会导致该错误的驱动器也会直接返回错误的状态 因此，不在客户端作为进行处理的重要信息，就近作为未出错处理)
        /// </summary>
        public const int ERR_CMD_WRONG = 0x03;
        /// <summary>
        /// 驱动器无响应
        /// </summary>
        public const int ERR_NO_RESPONSE = 0x04;
        /// <summary>
        /// 驱动器flash错
        /// </summary>
        public const int ERR_FLASH_ERROR = 0x05;


        /// <summary>
        /// 错误编号
        /// </summary>
        private int errNo;



        /// <summary>
        /// 用于错误返回的注释属性
        /// </summary>
        private string cmdString = null;

        private byte[] responseData = null;

        /// <summary>
        /// The handler delegates in VsmdInfo take this type. The ERR_ constants above are the codes
        /// it names.
        /// </summary>
        public VsmdEventArgs()
            : base()
        {

        }
    }
}
