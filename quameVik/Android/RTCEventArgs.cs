using System;
using System.Collections.Generic;
using AppKit;

namespace quameVik.Android
{
    /// <summary>
    /// Carries a status change, error or video frame from the connection to its listeners. Which
    /// properties are meaningful depends on Step.
    /// </summary>
    public class RTCEventArgs : EventArgs
    {
        private RTCStep step;
        private MqttMethodType methodType;
        private RTCErrorType errType;
        private string errMsg;
        private int imageRotate;
        private NSImage image;
        private long fps;
        private bool isRemote;
        /// <summary>
        /// 当前状态
        /// </summary>
        public RTCStep Step { get => step; set => step = value; }
        /// <summary>
        /// 请求失败时的请求MethodType标识
        /// </summary>
        public MqttMethodType MethodType { get => methodType; set => methodType = value; }
        /// <summary>
        /// 错误类型
        /// </summary>
        public RTCErrorType ErrType { get => errType; set => errType = value; }
        /// <summary>
        /// 错误描述
        /// </summary>
        public string ErrMsg { get => errMsg; set => errMsg = value; }

        /// <summary>
        /// 相差角度
        /// </summary>
        public int ImageRotate { get => imageRotate; set => imageRotate = value; }
        /// <summary>
        /// 视频数据帧对象
        /// </summary>
        public NSImage Image { get => image; set => image = value; }
        /// <summary>
        /// Fps
        /// </summary>
        public long Fps { get => fps; set => fps = value; }
        /// <summary>
        /// 是否是请求端
        /// </summary>
        public bool IsRemote { get => isRemote; set => isRemote = value; }

        /// <summary>
        /// Only ErrMsg gets a default; Image stays null and the enum fields start at their zero
        /// values.
        /// </summary>
        public RTCEventArgs()
        {
            ErrMsg = String.Empty;
        }
    }

    /// <summary>
    /// Raw data payload. Data is never initialised, so listeners must handle null.
    /// </summary>
    public class RTCDataArgs : EventArgs
    {
        public byte[] Data;
    }

    /// <summary>
    /// Signalling message. CodeResponse starts at Int32.MinValue so that "no code received" can be
    /// told apart from a real code such as 0.
    /// </summary>
    public class RTCSignalData
    {
        public int CodeResponse;
        public string EventType;
        public string Data;
        public RTCSignalData()
        {
            CodeResponse = Int32.MinValue;
            EventType = String.Empty;
            Data = String.Empty;
        }
    }

    /// <summary>
    /// 通知实时状态
    /// </summary>
    public class RTCNoticeLiveState
    {
        /// <summary>
        /// 连接状态
        /// </summary>
        public RTCIceState IceConnectionState;
        /// <summary>
        /// DataChannel状态
        /// </summary>
        public RTCOpenState DCConnectionState;
        /// <summary>
        /// 本地音频采集状态 
        /// </summary>
        public RTCOpenState LocalAudioState;
        /// <summary>
        /// 本地视频采集状态
        /// </summary>
        public RTCOpenState LocalVideoState;
        /// <summary>
        /// 远程方音频采集状态 
        /// </summary>
        public RTCOpenState RemoteAudioState;
        /// <summary>
        /// 远程方视频采集状态
        /// </summary>
        public RTCOpenState RemoteVideoState;

        /// <summary>
        /// Every state starts at Unknown until the first notification sets it, so readers can tell
        /// "not reported" from a real open or closed state.
        /// </summary>
        public RTCNoticeLiveState()
        {
            IceConnectionState = RTCIceState.Unknown;
            DCConnectionState = RTCOpenState.Unknown;
            LocalAudioState = RTCOpenState.Unknown;
            LocalVideoState = RTCOpenState.Unknown;
            RemoteAudioState = RTCOpenState.Unknown;
            RemoteVideoState = RTCOpenState.Unknown;
        }
    }

    /// <summary>
    /// Reliability settings for a data channel. RetransmitsMode is left at 0, and State is left at
    /// its zero enum value.
    /// </summary>
    public class RTCDataChannelParameter
    {
        /// <summary>
        /// 状态
        /// </summary>
        public RTCOpenState State;
        /// <summary>
        /// 重传方式
        /// </summary>
        public Int32 RetransmitsMode;
        /// <summary>
        /// 最大重传时间
        /// </summary>
        public Int32 MaxRetransmitTime;
        /// <summary>
        /// 最大重传次数 
        /// </summary>
        public Int32 MaxRetransmits;
        /// <summary>
        /// DataChannel发送端Lable 
        /// </summary>
        public string DCSendLabel;

        public RTCDataChannelParameter()
        {
            // Defaults are a maximum retransmit time of 2000 and at most 2 retransmits.
            MaxRetransmitTime = 2000;
            MaxRetransmits = 2;
            // The default send label is a fixed string; both peers must use the same label if they
            // match channels by label.
            DCSendLabel = "EPERM";
        }
    }

    /// <summary>
    /// 基本项
    /// </summary>
    public class RTCItemBase
    {
        /// <summary>
        /// 类型
        /// </summary>
        public string type;
        /// <summary>
        /// 对应TrackIdentifier
        /// </summary>
        public string id;
        /// <summary>
        /// 时间戳
        /// </summary>
        public long timestamp_us;
        /// <summary>
        /// Holds the value given through the timestamp setter; it is separate from timestamp_us.
        /// </summary>
        long timestamp_ms;
        /// <summary>
        /// Reads return timestamp_us when it is positive, otherwise the last value set. Writes go
        /// only to timestamp_ms, so a set value is hidden while timestamp_us is above zero. For
        /// example, with timestamp_us = 5 and a set of 9, reading gives 5.
        /// </summary>
        public long timestamp
        {
            get
            {
                if (this.timestamp_us > 0)
                {
                    return this.timestamp_us;
                }
                else
                {
                    return this.timestamp_ms;
                }
            }
            set
            {
                this.timestamp_ms = value;
            }
        }

        /// <summary>
        /// 构造
        /// </summary>
        public RTCItemBase()
        {
            // Strings start empty so that stats parsing and comparisons do not meet null.
            this.type = string.Empty;
            this.id = string.Empty;
        }
    }

    /// <summary>
    /// RTP基本项
    /// </summary>
    public class RTCRtpBase : RTCItemBase
    {
        public long ssrc;
        /// <summary>
        /// 类型(video or audio)
        /// </summary>
        public string kind;
        /// <summary>
        /// TrackIdentifier 
        /// </summary>
        public string trackId;
        /// <summary>
        /// 传输ID
        /// </summary>
        public string transportId;
        /// <summary>
        /// mediaType
        /// </summary>
        public string mediaType;
        /// <summary>
        /// jitter
        /// </summary>
        public double jitter;
        /// <summary>
        /// 发送丢包数
        /// </summary>
        public long packetsLost;
        /// <summary>
        /// 发送接收包
        /// </summary>
        public long packetsReceived;
        /// <summary>
        /// 发送接收空间量
        /// </summary>
        public long bytesReceived;
        /// <summary>
        /// 发送包数
        /// </summary>
        public long packetsSent;
        /// <summary>
        /// 发送发送空间量
        /// </summary>
        public long bytesSent;
        /// <summary>
        /// 真实接收数据概括
        /// </summary>
        public long headerBytesReceived;
        /// <summary>
        /// jitter Buffer时延
        /// </summary>
        public double jitterBufferDelay;
        /// <summary>
        /// jitter Buffer数量
        /// </summary>
        public long jitterBufferEmittedCount;
        /// <summary>
        /// 是否是Video
        /// </summary>
        public bool IsVideo
        {
            get
            {
                // Case-insensitive, so "Video" and "VIDEO" also count as video. A null kind
                // compares as not equal, giving false.
                return String.Compare(this.kind, "video", true) == 0;
            }
        }

        /// <summary>
        /// 构造
        /// </summary>
        public RTCRtpBase()
        {
            // Every string field starts empty, so IsVideo and the string comparisons work before
            // the stats are filled in.
            this.kind = string.Empty;
            this.trackId = string.Empty;
            this.transportId = string.Empty;
            this.mediaType = string.Empty;
        }
    }

    /// <summary>
    /// RTP音频
    /// </summary>
    public class RTCRtpAudio : RTCRtpBase
    {
        /// <summary>
        /// Packets discarded
        /// </summary>
        public long packetsDiscarded;
        /// <summary>
        /// FEC packets received
        /// </summary>
        public long fecPacketsReceived;
        /// <summary>
        /// FEC packets discarded
        /// </summary>
        public long fecPacketsDiscarded;
        /// <summary>
        /// Samples received
        /// </summary>
        public long totalSamplesReceived;
        /// <summary>
        /// Concealed samples
        /// </summary>
        public long concealedSamples;
        /// <summary>
        /// Silent concealed samples 
        /// </summary>
        public long silentConcealedSamples;
        /// <summary>
        /// Concealment events
        /// </summary>
        public long concealmentEvents;
        /// <summary>
        /// Inserted samples for deceleration
        /// </summary>
        public long insertedSamplesForDeceleration;
        /// <summary>
        /// Removed samples for acceleration
        /// </summary>
        public long removedSamplesForAcceleration;
        /// <summary>
        /// Total audio energy
        /// </summary>
        public long totalAudioEnergy;
        /// <summary>
        /// Total samples duration
        /// </summary>
        public long totalSamplesDuration;
    }

    /// <summary>
    /// RTP视频统计
    /// </summary>
    public class RTCRtpVideo : RTCRtpAudio
    {
        /// <summary>
        /// 最后一次收到包的时间戳 
        /// </summary>
        public long lastPacketReceivedTimestamp;
        /// <summary>
        /// 接收帧数量
        /// </summary>
        public long framesReceived;
        /// <summary>
        /// 帧宽度
        /// </summary>
        public long frameWidth;
        /// <summary>
        /// 帧高度
        /// </summary>
        public long frameHeight;
        /// <summary>
        /// 解码帧数量
        /// </summary>
        public long framesDecoded;
        /// <summary>
        /// 关键帧数量
        /// </summary>
        public long keyFramesDecoded;
        /// <summary>
        /// 丢失帧数量 
        /// </summary>
        public long framesDropped;
        /// <summary>
        /// 解码过程时间
        /// </summary>
        public double totalDecodeTime;
        /// <summary>
        /// 帧之间平均延时
        /// </summary>
        public double totalInterFrameDelay;
        /// <summary>
        /// 帧之间延时平方和
        /// </summary>
        public double totalSquaredInterFrameDelay;
        /// <summary>
        /// 解码实现方式
        /// </summary>
        public string decoderImplementation;
        /// <summary>
        /// 强制I帧技术发送数量
        /// </summary>
        public long firCount;
        /// <summary>
        /// 请求编码片
        /// </summary>
        public long pliCount;
        /// <summary>
        /// 非误确认数量
        /// </summary>
        public long nackCount;
        /// <summary>
        /// 每个包的QP总和
        /// </summary>
        public long qpSum;
        /// <summary>
        /// 屏幕宽
        /// </summary>
        public long ScreenWidth;
        /// <summary>
        /// 屏幕高
        /// </summary>
        public long ScreenHeight;
        /// <summary>
        /// 构造
        /// </summary>
        public RTCRtpVideo()
        {
            // These defaults include the sender-side string fields declared below the constructor.
            this.decoderImplementation = string.Empty;
            this.codecId = string.Empty;
            this.mediaSourceId = string.Empty;
            this.remoteId = string.Empty;
            this.qualityLimitationReason = string.Empty;
            this.qualityLimitationDurations = string.Empty;
            this.contentType = string.Empty;
            this.encoderImplementation = string.Empty;
        }


        //发送端使用
        /// <summary>
        /// RTCStats's id of a stats object, of type RTCCodec.
        /// </summary>
        public string codecId;
        /// <summary>
        /// RTCStats's id of a stats object, of type RTCMediaSource.
        /// </summary>
        public string mediaSourceId;
        /// <summary>
        /// The identifier of the stats object representing the receiving end's remote-inbound-rtp in this local context.
        /// </summary>
        public string remoteId;
        /// <summary>
        /// packets sent
        /// </summary>
        public long packetsSent;
        /// <summary>
        /// retransmitted packets sent
        /// </summary>
        public long retransmittedPacketsSent;
        /// <summary>
        /// bytes sent
        /// </summary>
        public long bytesSent;
        /// <summary>
        /// header bytes sent
        /// </summary>
        public long headerBytesSent;
        /// <summary>
        /// retransmitted bytes sent
        /// </summary>
        public long retransmittedBytesSent;
        /// <summary>
        /// frames encoded
        /// </summary>
        public long framesEncoded;
        /// <summary>
        /// key frames encoded
        /// </summary>
        public long keyFramesEncoded;
        /// <summary>
        /// total encode time, in seconds
        /// </summary>
        public double totalEncodeTime;
        /// <summary>
        /// total encoded bytes target
        /// </summary>
        public long totalEncodedBytesTarget;
        /// <summary>
        /// configured FPS
        /// </summary>
        public long framesPerSecond;
        /// <summary>
        /// frames sent
        /// </summary>
        public long framesSent;
        /// <summary>
        /// huge frames sent/ (total size &gt;= 2500 bytes(3 * avg frame size) and avg frame size &gt; 500 bytes)
        /// </summary>
        public long hugeFramesSent;
        /// <summary>
        /// total packet send delay
        /// </summary>
        public double totalPacketSendDelay;
        /// <summary>
        /// quality limitation reason
        /// </summary>
        public string qualityLimitationReason;
        /// <summary>
        /// quality limitation durations
        /// </summary>
        public string qualityLimitationDurations;
        /// <summary>
        /// quality limitation resolution changes
        /// </summary>
        public long qualityLimitationResolutionChanges;
        /// <summary>
        /// determines whether the source is screencast or video
        /// </summary>
        public string contentType;
        /// <summary>
        /// encoder implementation
        /// </summary>
        public string encoderImplementation;
    }

    /// <summary>
    /// 传输通道
    /// </summary>
    public class RTCTransport : RTCItemBase
    {

        //发送端使用

        /// <summary>
        /// bytesSent: The total number of payload bytes sent on this PeerConnection, i.e. not including headers or padding.
        /// </summary>
        public long bytesSent;
        /// <summary>
        /// bytesReceived: The total number of bytes received on this PeerConnection, i.e. not including headers or padding.
        /// </summary>
        public long bytesReceived;
        /// <summary>
        /// packetsSent: The total number of packets sent on this PeerConnection.
        /// </summary>
        public long packetsSent;
        /// <summary>
        /// packetsReceived: The total number of packets received on this PeerConnection.
        /// </summary>
        public long packetsReceived;
        /// <summary>
        /// dtlsState: The state of the DTLS transport.
        /// </summary>
        public string dtlsState;
        /// <summary>
        /// The selectedCandidatePairId: is a unique identifier that is associated to the object that was inspected to produce this RTCTransportStats object.
        /// </summary>
        public string selectedCandidatePairId;
        /// <summary>
        /// localCertificateId: The stats ID of the local certificate associated with the transport.
        /// </summary>
        public string localCertificateId;

        /// <summary>
        ///  Number of times that the selected candidate pair of this transport has changed. Represents SelectedCandidatePairChanges from https://w3c.github.io/webrtc-stats/#dom-rtctransportstats.
        /// </summary>
        public long selectedCandidatePairChanges;

        /// <summary>
        /// 构造
        /// </summary>
        public RTCTransport()
        {
            this.dtlsState = string.Empty;
            this.selectedCandidatePairId = string.Empty;
            this.localCertificateId = string.Empty;
        }
    }

    /// <summary>
    /// 连接对
    /// </summary>
    public class RTCCandidatePair : RTCItemBase
    {
        /// <summary>
        /// RTCStats's id of a stats object, of type RTCTransport.
        /// </summary>
        public string transportId;
        /// <summary>
        /// The identifier of the stats object representing the candidate that is produced locally.
        /// </summary>
        public string localCandidateId;
        /// <summary>
        /// The identifier of the stats object representing the candidate that the remote peer sent.
        /// </summary>
        public string remoteCandidateId;
        /// <summary>
        /// status
        /// </summary>
        public string state;
        /// <summary>
        /// priority
        /// </summary>
        public long priority;
        /// <summary>
        /// nominated
        /// </summary>
        public bool nominated;
        /// <summary>
        /// Indicates whether or not there are packets left to send out from the pair after connectivity has been lost.
        /// </summary>
        public bool writable;
        /// <summary>
        /// packetsSent: Represents the total number of connectivity check packets
        /// that have been sent on the candidate pair. 
        /// <para>
        /// bytesSent: Represents the total number of payload bytes sent on a candidate pair,
        /// excluding retransmissions. Only bytes sent over the wire are included, which is also before encryption and after compression.
        /// </para>
        /// </summary>
        public long packetsSent;
        /// <summary>
        /// packetsReceived: Represents the total number of connectivity check packets that have been received on the candidate pair.
        /// <para>
        /// bytesReceived: Represents the total number of payload bytes received on a candidate pair, i.e.not including headers or padding before decryption and after decompression.
        /// </para>
        /// </summary>
        public long packetsReceived;
        /// <summary>
        /// 发送空间量: Represents the sum of payload bytes sent by this candidate pair.
        /// </summary>
        public long bytesSent;
        /// <summary>
        /// 接收空间量: Represents the sum of payload bytes received by this candidate pair.
        /// </summary>
        public long bytesReceived;
        /// <summary>
        /// requestsReceived: Represents the total number of connectivity check requests received (including retransmissions).
        /// </summary>
        public long requestsReceived;
        /// <summary>
        /// requestsSent: Represents the total number of connectivity check rquests sent (not including retransmissions).
        /// </summary>
        public long requestsSent;
        /// <summary>
        /// responsesReceived: Represents the total number of connectivity check responses received.
        /// </summary>
        public long responsesReceived;
        /// <summary>
        /// responsesSent: Represents the total number of connectivity check responses sent.
        /// </summary>
        public long responsesSent;
        /// <summary>
        /// consentRequestsSent: Represents the total number of consent requests sent.
        /// </summary>
        public long consentRequestsSent;
        /// <summary>
        /// packetsDiscardedOnSend: Total number of packets for this candidate pair that have been discarded due to socket errors.
        /// </summary>
        public long packetsDiscardedOnSend;
        /// <summary>
        /// bytesDiscardedOnSend: Total number of bytes for this candidate pair that have been discarded due to socket errors.
        /// </summary>
        public long bytesDiscardedOnSend;
        /// <summary>
        /// totalRoundTripTime: Represents the sum of all round trip time measurements in seconds since the beginning of the session,
        /// based on STUN connectivity check responses (responsesReceived), including those that reply to requests that are sent
        /// in order to verify consent.The average round trip time can be computed from totalRoundTripTime by dividing it by responsesReceived.
        /// </summary>
        public double totalRoundTripTime;
        /// <summary>
        /// currentRoundTripTime: Represents the latest known round trip time, measured in seconds, computed from both STUN connectivity checks,
        /// including those that are sent for consent verification.
        /// </summary>
        public double currentRoundTripTime;

        /// <summary>
        /// 构造
        /// </summary>
        public RTCCandidatePair()
        {
            this.transportId = string.Empty;
            this.localCandidateId = string.Empty;
            this.remoteCandidateId = string.Empty;
            this.state = string.Empty;
        }

    }

    /// <summary>
    /// 候选项
    /// </summary>
    public class RTCCandidate : RTCItemBase
    {
        /// <summary>
        /// RTCStats's id of a stats object, of type RTCTransport.
        /// </summary>
        public string transportId;
        /// <summary>
        /// 是否是Remote
        /// </summary>
        public bool isRemote;
        /// <summary>
        /// ip
        /// </summary>
        public string ip;
        public string address;
        public long port;
        public string protocol;
        /// <summary>
        /// stun代表了通过公网打洞出来的（server reflexive）地址，local是内网的主机地址，turn/relay代表了穿透失败之后，手机是做了模拟的媒体中转地址 （turn中转服务器地址）。
        /// </summary>
        public string candidateType;
        public long priority;

        /// <summary>
        /// 直连类型
        /// </summary>
        public RTCCandidateType Type
        {
            get
            {
                RTCCandidateType candType = RTCCandidateType.Unknown;
                // Parsing is case-sensitive and accepts numeric strings. An empty, null or
                // unrecognised candidateType gives Unknown.
                if (!Enum.TryParse<RTCCandidateType>(this.candidateType, out candType))
                {
                    // TryParse sets the out value to the default on failure, so Unknown is
                    // assigned again here explicitly.
                    candType = RTCCandidateType.Unknown;
                }
                return candType;
            }
        }
        /// <summary>
        /// 构造
        /// </summary>
        public RTCCandidate()
        {
            this.transportId = string.Empty;
            this.ip = string.Empty;
            this.address = string.Empty;
            this.protocol = string.Empty;
            this.candidateType = string.Empty;
        }
    }



    /// <summary>
    /// 编码解码器
    /// </summary>
    public class RTCCodec : RTCItemBase
    {
        /// <summary>
        /// 编码器名称
        /// </summary>
        public string mimeType;
        /// <summary>
        /// RTCStats's id of a stats object, of type RTCTransport.
        /// </summary>
        public string transportId;
        /// <summary>
        /// payloadType: 48 Specifies a particular MediaCodec.
        /// </summary>
        public string payloadType;
        /// <summary>
        /// 25 Provides information about clock rates.
        /// </summary>
        public string clockRate;
        /// <summary>
        /// sdpFmtpLine
        /// </summary>
        public string sdpFmtpLine;
        /// <summary>
        /// channels
        /// </summary>
        public string channels;

        /// <summary>
        /// 编码器名称
        /// </summary>
        public string CodecName
        {
            // Removes the "video" or "audio" prefix only when mimeType has exactly one slash. For
            // example, "video/VP8" gives "VP8", and "audio/opus" gives "opus". Any other shape is returned
            // as is.
            get
            {
                String name = this.mimeType;
                // mimeType must not be null here. The constructor sets it to empty, and "" splits
                // into a single item, so it is returned unchanged.
                String[] items = this.mimeType.Split('/', StringSplitOptions.None);
                if (items.Length == 2)
                {
                    if (items[0].StartsWith("video", StringComparison.OrdinalIgnoreCase))
                    {
                        name = items[1];
                    }
                    else if (items[0].StartsWith("audio", StringComparison.OrdinalIgnoreCase))
                    {
                        name = items[1];
                    }
                }
                return name;
            }
        }

        /// <summary>
        /// 构造
        /// </summary>
        public RTCCodec()
        {
            this.mimeType = string.Empty;
            this.transportId = string.Empty;
            this.payloadType = string.Empty;
            this.clockRate = string.Empty;
            this.sdpFmtpLine = string.Empty;
            this.channels = string.Empty;
        }
    }

    /// <summary>
    /// 打洞时中转服务器
    /// </summary>
    public class RTCTurn
    {
        /// <summary>
        /// UserName
        /// </summary>
        public string UserName;
        /// <summary>
        /// Password
        /// </summary>
        public string Password;
        /// <summary>
        /// Urls
        /// </summary>
        public List<string> ListUrls;
        /// <summary>
        /// Relay server credentials with an empty URL list by default, so callers can iterate or
        /// add to it without a null check.
        /// </summary>
        public RTCTurn()
        {
            this.UserName = string.Empty;
            this.Password = string.Empty;
            this.ListUrls = new List<string>();
        }
    }
}
