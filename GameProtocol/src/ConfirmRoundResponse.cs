/*
 * Five Protocol Buffers messages built on Google.Protobuf: a round-confirmation result code, a map
 * of 64-bit keys to confirm flags, an end-of-round summary with an index, five keyed maps and a
 * round time, a single ready flag, and a map of ready flags. Each type works the same way: its
 * static Parser builds an empty instance and fills it through MergeFrom(CodedInputStream), WriteTo
 * emits the fields, and CalculateSize returns the byte count WriteTo produces. Scalar fields at
 * their default (zero, false or Succeed) are neither written nor counted, so a reader gets the
 * default back from their absence. Descriptors are looked up by position in
 * GameReflection.Descriptor.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace GameProtocol.Protocols {

  #region Messages
  /// <summary>
  /// Reply carrying one enum, Result; an instance with Result left at Succeed encodes to zero
  /// bytes.
  /// </summary>
  public sealed class ConfirmRoundResponse : pb::IMessage<ConfirmRoundResponse> {
    /// <summary>
    /// Shared parser; the factory gives each parse a fresh empty message, so every field starts at
    /// its default before MergeFrom runs.
    /// </summary>
    private static readonly pb::MessageParser<ConfirmRoundResponse> _parser = new pb::MessageParser<ConfirmRoundResponse>(() => new ConfirmRoundResponse());
    public static pb::MessageParser<ConfirmRoundResponse> Parser { get { return _parser; } }

    public static pbr::MessageDescriptor Descriptor {
      // Index 3 is this message's position among GameReflection's message types; the four messages
      // below use 4 to 7 in the order they appear here.
      get { return global::GameProtocol.Protocols.GameReflection.Descriptor.MessageTypes[3]; }
    }

    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    public ConfirmRoundResponse() {
    }

    /// <summary>
    /// Copy constructor behind Clone; the enum is a value type, so the copy shares no state with
    /// the source.
    /// </summary>
    public ConfirmRoundResponse(ConfirmRoundResponse other) : this() {
      result_ = other.result_;
    }

    public ConfirmRoundResponse Clone() {
      return new ConfirmRoundResponse(this);
    }

    public const int ResultFieldNumber = 1;
    /// <summary>
    /// Starts at Succeed (0), the same value an absent field decodes to, so a fresh response and an
    /// empty parsed one both read as Succeed.
    /// </summary>
    private global::GameProtocol.Protocols.ConfirmRoundResponse.Types.Result result_ = global::GameProtocol.Protocols.ConfirmRoundResponse.Types.Result.Succeed;
    public global::GameProtocol.Protocols.ConfirmRoundResponse.Types.Result Result {
      get { return result_; }
      set {
        result_ = value;
      }
    }

    public override bool Equals(object other) {
      return Equals(other as ConfirmRoundResponse);
    }

    /// <summary>
    /// After the null and same-reference shortcuts, Result is the only field compared, so two
    /// responses are equal exactly when their codes match.
    /// </summary>
    public bool Equals(ConfirmRoundResponse other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (Result != other.Result) return false;
      return true;
    }

    public override int GetHashCode() {
      int hash = 1;
      // Seed 1 is XORed with the code only when it differs from Succeed, so a default response
      // hashes to 1.
      if (Result != global::GameProtocol.Protocols.ConfirmRoundResponse.Types.Result.Succeed) hash ^= Result.GetHashCode();
      return hash;
    }

    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    public void WriteTo(pb::CodedOutputStream output) {
      // WriteTo and CalculateSize test the same condition, which keeps the written bytes and the
      // computed size in step.
      if (Result != global::GameProtocol.Protocols.ConfirmRoundResponse.Types.Result.Succeed) {
        // Tag 8 is field 1 with wire type 0 (varint): (1 << 3) | 0 = 8.
        output.WriteRawTag(8);
        output.WriteEnum((int) Result);
      }
    }

    public int CalculateSize() {
      int size = 0;
      if (Result != global::GameProtocol.Protocols.ConfirmRoundResponse.Types.Result.Succeed) {
        // One byte for tag 8 plus the varint length of the enum; for Failed (1) this gives 1 + 1 =
        // 2 bytes.
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) Result);
      }
      return size;
    }

    public void MergeFrom(ConfirmRoundResponse other) {
      if (other == null) {
        return;
      }
      // Only a non-Succeed code overwrites this one, because Succeed cannot be told apart from an
      // unset field; merging a Succeed response into a Failed one leaves Failed.
      if (other.Result != global::GameProtocol.Protocols.ConfirmRoundResponse.Types.Result.Succeed) {
        Result = other.Result;
      }
    }

    public void MergeFrom(pb::CodedInputStream input) {
      uint tag;
      // ReadTag returns 0 at the end of input, which ends the loop; if a field appears twice, the
      // later value overwrites the earlier.
      while ((tag = input.ReadTag()) != 0) {
        switch(tag) {
          default:
            // Tags this type does not declare are skipped and not stored, so such fields are
            // dropped on parse.
            input.SkipLastField();
            break;
          case 8: {
            // The int is cast without a range check, so a number outside 0..4 survives as an
            // undefined Result value; unlike MergeFrom(other), this assigns even Succeed.
            result_ = (global::GameProtocol.Protocols.ConfirmRoundResponse.Types.Result) input.ReadEnum();
            break;
          }
        }
      }
    }

    #region Nested types
    /// <summary>Container for nested types declared in the ConfirmRoundResponse message type.</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static class Types {
      /// <summary>
      /// These numbers are the wire values; the default checks above compare against Succeed, the
      /// zero value an absent field decodes to.
      /// </summary>
      public enum Result {
        [pbr::OriginalName("Succeed")] Succeed = 0,
        [pbr::OriginalName("Failed")] Failed = 1,
        [pbr::OriginalName("NotFull")] NotFull = 2,
        [pbr::OriginalName("Head2FootError")] Head2FootError = 3,
        [pbr::OriginalName("SpecialError")] SpecialError = 4,
      }

    }
    #endregion

  }

  /// <summary>
  /// Message whose only field is a map from 64-bit integer keys to bool flags, sent as repeated
  /// entries under field 1.
  /// </summary>
  public sealed class ConfirmRoundMessage : pb::IMessage<ConfirmRoundMessage> {
    private static readonly pb::MessageParser<ConfirmRoundMessage> _parser = new pb::MessageParser<ConfirmRoundMessage>(() => new ConfirmRoundMessage());
    public static pb::MessageParser<ConfirmRoundMessage> Parser { get { return _parser; } }

    public static pbr::MessageDescriptor Descriptor {
      get { return global::GameProtocol.Protocols.GameReflection.Descriptor.MessageTypes[4]; }
    }

    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    public ConfirmRoundMessage() {
    }

    public ConfirmRoundMessage(ConfirmRoundMessage other) : this() {
      // The map is cloned and not shared, so later edits to the copy's Confirms leave the source
      // untouched.
      confirms_ = other.confirms_.Clone();
    }

    public ConfirmRoundMessage Clone() {
      return new ConfirmRoundMessage(this);
    }

    public const int ConfirmsFieldNumber = 1;
    /// <summary>
    /// Each map entry is encoded as a small nested record: key as field 1 varint (tag 8), value as
    /// field 2 varint (tag 16), and the whole entry under tag 10, field 1 length-delimited: (1
    /// &lt;&lt; 3) | 2.
    /// </summary>
    private static readonly pbc::MapField<long, bool>.Codec _map_confirms_codec
        = new pbc::MapField<long, bool>.Codec(pb::FieldCodec.ForInt64(8), pb::FieldCodec.ForBool(16), 10);
    /// <summary>
    /// Readonly and exposed without a setter, so callers change the contents through Confirms but
    /// cannot replace the map itself.
    /// </summary>
    private readonly pbc::MapField<long, bool> confirms_ = new pbc::MapField<long, bool>();
    public pbc::MapField<long, bool> Confirms {
      get { return confirms_; }
    }

    public override bool Equals(object other) {
      return Equals(other as ConfirmRoundMessage);
    }

    public bool Equals(ConfirmRoundMessage other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Map equality compares the key/value entries, not the map instances.
      if (!Confirms.Equals(other.Confirms)) return false;
      return true;
    }

    public override int GetHashCode() {
      int hash = 1;
      // The map's hash is always mixed into seed 1, whether or not it has entries.
      hash ^= Confirms.GetHashCode();
      return hash;
    }

    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    public void WriteTo(pb::CodedOutputStream output) {
      // Writes one tag-10 record per entry; an empty map writes nothing.
      confirms_.WriteTo(output, _map_confirms_codec);
    }

    public int CalculateSize() {
      int size = 0;
      size += confirms_.CalculateSize(_map_confirms_codec);
      return size;
    }

    public void MergeFrom(ConfirmRoundMessage other) {
      if (other == null) {
        return;
      }
      // Entries from other are added into this map through MapField.Add; entries already here and
      // absent from other are kept.
      confirms_.Add(other.confirms_);
    }

    public void MergeFrom(pb::CodedInputStream input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
        switch(tag) {
          default:
            input.SkipLastField();
            break;
          case 10: {
            // Each tag-10 record carries one entry, so this case runs once per entry in the
            // stream.
            confirms_.AddEntriesFrom(input, _map_confirms_codec);
            break;
          }
        }
      }
    }

  }

  /// <summary>
  /// End-of-round summary: an int index, five maps keyed by 64-bit integers, and a 64-bit round
  /// time under field number 10.
  /// </summary>
  public sealed class EndRoundMessage : pb::IMessage<EndRoundMessage> {
    private static readonly pb::MessageParser<EndRoundMessage> _parser = new pb::MessageParser<EndRoundMessage>(() => new EndRoundMessage());
    public static pb::MessageParser<EndRoundMessage> Parser { get { return _parser; } }

    public static pbr::MessageDescriptor Descriptor {
      get { return global::GameProtocol.Protocols.GameReflection.Descriptor.MessageTypes[5]; }
    }

    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    public EndRoundMessage() {
    }

    /// <summary>
    /// Scalars are copied and each of the five maps is cloned, so the copy's maps are separate
    /// instances from the source's.
    /// </summary>
    public EndRoundMessage(EndRoundMessage other) : this() {
      index_ = other.index_;
      cardDatas_ = other.cardDatas_.Clone();
      roundScores_ = other.roundScores_.Clone();
      totalScores_ = other.totalScores_.Clone();
      clearingInfos_ = other.clearingInfos_.Clone();
      readyStates_ = other.readyStates_.Clone();
      roundTime_ = other.roundTime_;
    }

    public EndRoundMessage Clone() {
      return new EndRoundMessage(this);
    }

    public const int IndexFieldNumber = 1;
    private int index_;
    public int Index {
      get { return index_; }
      set {
        index_ = value;
      }
    }

    public const int CardDatasFieldNumber = 2;
    /// <summary>
    /// Values in this map are PlayerCardData messages, so the value codec uses tag 18 (field 2,
    /// length-delimited) with that type's Parser; the entry tag 18 is field 2 of this message.
    /// </summary>
    private static readonly pbc::MapField<long, global::GameProtocol.Protocols.PlayerCardData>.Codec _map_cardDatas_codec
        = new pbc::MapField<long, global::GameProtocol.Protocols.PlayerCardData>.Codec(pb::FieldCodec.ForInt64(8), pb::FieldCodec.ForMessage(18, global::GameProtocol.Protocols.PlayerCardData.Parser), 18);
    private readonly pbc::MapField<long, global::GameProtocol.Protocols.PlayerCardData> cardDatas_ = new pbc::MapField<long, global::GameProtocol.Protocols.PlayerCardData>();
    public pbc::MapField<long, global::GameProtocol.Protocols.PlayerCardData> CardDatas {
      get { return cardDatas_; }
    }

    public const int RoundScoresFieldNumber = 3;
    /// <summary>
    /// Entry tags for the maps of fields 3 to 6 are (n &lt;&lt; 3) | 2, giving 26, 34, 42 and 50;
    /// for example, field 5 gives 40 + 2 = 42.
    /// </summary>
    private static readonly pbc::MapField<long, int>.Codec _map_roundScores_codec
        = new pbc::MapField<long, int>.Codec(pb::FieldCodec.ForInt64(8), pb::FieldCodec.ForInt32(16), 26);
    private readonly pbc::MapField<long, int> roundScores_ = new pbc::MapField<long, int>();
    public pbc::MapField<long, int> RoundScores {
      get { return roundScores_; }
    }

    public const int TotalScoresFieldNumber = 4;
    private static readonly pbc::MapField<long, int>.Codec _map_totalScores_codec
        = new pbc::MapField<long, int>.Codec(pb::FieldCodec.ForInt64(8), pb::FieldCodec.ForInt32(16), 34);
    private readonly pbc::MapField<long, int> totalScores_ = new pbc::MapField<long, int>();
    public pbc::MapField<long, int> TotalScores {
      get { return totalScores_; }
    }

    public const int ClearingInfosFieldNumber = 5;
    private static readonly pbc::MapField<long, long>.Codec _map_clearingInfos_codec
        = new pbc::MapField<long, long>.Codec(pb::FieldCodec.ForInt64(8), pb::FieldCodec.ForInt64(16), 42);
    private readonly pbc::MapField<long, long> clearingInfos_ = new pbc::MapField<long, long>();
    public pbc::MapField<long, long> ClearingInfos {
      get { return clearingInfos_; }
    }

    public const int ReadyStatesFieldNumber = 6;
    private static readonly pbc::MapField<long, bool>.Codec _map_readyStates_codec
        = new pbc::MapField<long, bool>.Codec(pb::FieldCodec.ForInt64(8), pb::FieldCodec.ForBool(16), 50);
    private readonly pbc::MapField<long, bool> readyStates_ = new pbc::MapField<long, bool>();
    public pbc::MapField<long, bool> ReadyStates {
      get { return readyStates_; }
    }

    /// <summary>
    /// Field numbers jump from 6 to 10; the tag is (10 &lt;&lt; 3) | 0 = 80, which still fits in
    /// one byte.
    /// </summary>
    public const int RoundTimeFieldNumber = 10;
    private long roundTime_;
    public long RoundTime {
      get { return roundTime_; }
      set {
        roundTime_ = value;
      }
    }

    public override bool Equals(object other) {
      return Equals(other as EndRoundMessage);
    }

    public bool Equals(EndRoundMessage other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (Index != other.Index) return false;
      if (!CardDatas.Equals(other.CardDatas)) return false;
      if (!RoundScores.Equals(other.RoundScores)) return false;
      if (!TotalScores.Equals(other.TotalScores)) return false;
      if (!ClearingInfos.Equals(other.ClearingInfos)) return false;
      if (!ReadyStates.Equals(other.ReadyStates)) return false;
      if (RoundTime != other.RoundTime) return false;
      return true;
    }

    public override int GetHashCode() {
      int hash = 1;
      // Maps are always mixed in, and the scalars only when non-zero, over the same fields Equals
      // compares.
      if (Index != 0) hash ^= Index.GetHashCode();
      hash ^= CardDatas.GetHashCode();
      hash ^= RoundScores.GetHashCode();
      hash ^= TotalScores.GetHashCode();
      hash ^= ClearingInfos.GetHashCode();
      hash ^= ReadyStates.GetHashCode();
      if (RoundTime != 0L) hash ^= RoundTime.GetHashCode();
      return hash;
    }

    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    /// <summary>
    /// Fields go out in field-number order: index, the five maps, then round time.
    /// </summary>
    public void WriteTo(pb::CodedOutputStream output) {
      if (Index != 0) {
        output.WriteRawTag(8);
        output.WriteInt32(Index);
      }
      cardDatas_.WriteTo(output, _map_cardDatas_codec);
      roundScores_.WriteTo(output, _map_roundScores_codec);
      totalScores_.WriteTo(output, _map_totalScores_codec);
      clearingInfos_.WriteTo(output, _map_clearingInfos_codec);
      readyStates_.WriteTo(output, _map_readyStates_codec);
      if (RoundTime != 0L) {
        output.WriteRawTag(80);
        output.WriteInt64(RoundTime);
      }
    }

    public int CalculateSize() {
      int size = 0;
      // Same conditions as WriteTo, so a message with Index 0, empty maps and RoundTime 0 sizes
      // and writes to zero bytes.
      if (Index != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(Index);
      }
      size += cardDatas_.CalculateSize(_map_cardDatas_codec);
      size += roundScores_.CalculateSize(_map_roundScores_codec);
      size += totalScores_.CalculateSize(_map_totalScores_codec);
      size += clearingInfos_.CalculateSize(_map_clearingInfos_codec);
      size += readyStates_.CalculateSize(_map_readyStates_codec);
      if (RoundTime != 0L) {
        // For RoundTime 1000, which needs 10 bits, ComputeInt64Size gives 2 varint bytes of 7 bits
        // each, so the field costs 1 + 2 = 3 bytes.
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(RoundTime);
      }
      return size;
    }

    /// <summary>
    /// Non-zero scalars from other overwrite the current values, and zero ones leave them as they
    /// are; entries from other are added into each of the five maps.
    /// </summary>
    public void MergeFrom(EndRoundMessage other) {
      if (other == null) {
        return;
      }
      if (other.Index != 0) {
        Index = other.Index;
      }
      cardDatas_.Add(other.cardDatas_);
      roundScores_.Add(other.roundScores_);
      totalScores_.Add(other.totalScores_);
      clearingInfos_.Add(other.clearingInfos_);
      readyStates_.Add(other.readyStates_);
      if (other.RoundTime != 0L) {
        RoundTime = other.RoundTime;
      }
    }

    public void MergeFrom(pb::CodedInputStream input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
        switch(tag) {
          default:
            input.SkipLastField();
            break;
          case 8: {
            // Assigned even when the stream carries 0, unlike MergeFrom(EndRoundMessage), which
            // ignores a zero Index.
            Index = input.ReadInt32();
            break;
          }
          case 18: {
            cardDatas_.AddEntriesFrom(input, _map_cardDatas_codec);
            break;
          }
          case 26: {
            roundScores_.AddEntriesFrom(input, _map_roundScores_codec);
            break;
          }
          case 34: {
            totalScores_.AddEntriesFrom(input, _map_totalScores_codec);
            break;
          }
          case 42: {
            clearingInfos_.AddEntriesFrom(input, _map_clearingInfos_codec);
            break;
          }
          case 50: {
            readyStates_.AddEntriesFrom(input, _map_readyStates_codec);
            break;
          }
          case 80: {
            // Tag 80 is field 10 read as a varint.
            RoundTime = input.ReadInt64();
            break;
          }
        }
      }
    }

  }

  /// <summary>
  /// Request carrying one bool; false is the default and is not sent, so a false request encodes to
  /// zero bytes.
  /// </summary>
  public sealed class ReadyRoundRequest : pb::IMessage<ReadyRoundRequest> {
    private static readonly pb::MessageParser<ReadyRoundRequest> _parser = new pb::MessageParser<ReadyRoundRequest>(() => new ReadyRoundRequest());
    public static pb::MessageParser<ReadyRoundRequest> Parser { get { return _parser; } }

    public static pbr::MessageDescriptor Descriptor {
      get { return global::GameProtocol.Protocols.GameReflection.Descriptor.MessageTypes[6]; }
    }

    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    public ReadyRoundRequest() {
    }

    public ReadyRoundRequest(ReadyRoundRequest other) : this() {
      ready_ = other.ready_;
    }

    public ReadyRoundRequest Clone() {
      return new ReadyRoundRequest(this);
    }

    public const int ReadyFieldNumber = 1;
    private bool ready_;
    public bool Ready {
      get { return ready_; }
      set {
        ready_ = value;
      }
    }

    public override bool Equals(object other) {
      return Equals(other as ReadyRoundRequest);
    }

    public bool Equals(ReadyRoundRequest other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (Ready != other.Ready) return false;
      return true;
    }

    public override int GetHashCode() {
      int hash = 1;
      // A true flag XORs its hash into seed 1; false leaves the hash at 1.
      if (Ready != false) hash ^= Ready.GetHashCode();
      return hash;
    }

    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    public void WriteTo(pb::CodedOutputStream output) {
      if (Ready != false) {
        output.WriteRawTag(8);
        output.WriteBool(Ready);
      }
    }

    public int CalculateSize() {
      int size = 0;
      if (Ready != false) {
        // One tag byte plus one value byte, since a bool varint is always a single byte.
        size += 1 + 1;
      }
      return size;
    }

    public void MergeFrom(ReadyRoundRequest other) {
      if (other == null) {
        return;
      }
      // A false flag cannot be told apart from an unset one, so this merge never turns true back
      // to false.
      if (other.Ready != false) {
        Ready = other.Ready;
      }
    }

    public void MergeFrom(pb::CodedInputStream input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
        switch(tag) {
          default:
            input.SkipLastField();
            break;
          case 8: {
            // Reading an explicit false from the stream does set Ready to false, unlike the object
            // merge.
            Ready = input.ReadBool();
            break;
          }
        }
      }
    }

  }

  /// <summary>
  /// Response with one map of 64-bit keys to ready flags under field 1, with the same entry layout
  /// and tag 10 as ConfirmRoundMessage's map.
  /// </summary>
  public sealed class ReadyRoundResponse : pb::IMessage<ReadyRoundResponse> {
    private static readonly pb::MessageParser<ReadyRoundResponse> _parser = new pb::MessageParser<ReadyRoundResponse>(() => new ReadyRoundResponse());
    public static pb::MessageParser<ReadyRoundResponse> Parser { get { return _parser; } }

    public static pbr::MessageDescriptor Descriptor {
      get { return global::GameProtocol.Protocols.GameReflection.Descriptor.MessageTypes[7]; }
    }

    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    public ReadyRoundResponse() {
    }

    public ReadyRoundResponse(ReadyRoundResponse other) : this() {
      // The map is cloned, so the copy's ReadyStates is a separate instance.
      readyStates_ = other.readyStates_.Clone();
    }

    public ReadyRoundResponse Clone() {
      return new ReadyRoundResponse(this);
    }

    public const int ReadyStatesFieldNumber = 1;
    private static readonly pbc::MapField<long, bool>.Codec _map_readyStates_codec
        = new pbc::MapField<long, bool>.Codec(pb::FieldCodec.ForInt64(8), pb::FieldCodec.ForBool(16), 10);
    private readonly pbc::MapField<long, bool> readyStates_ = new pbc::MapField<long, bool>();
    public pbc::MapField<long, bool> ReadyStates {
      get { return readyStates_; }
    }

    public override bool Equals(object other) {
      return Equals(other as ReadyRoundResponse);
    }

    public bool Equals(ReadyRoundResponse other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (!ReadyStates.Equals(other.ReadyStates)) return false;
      return true;
    }

    public override int GetHashCode() {
      int hash = 1;
      hash ^= ReadyStates.GetHashCode();
      return hash;
    }

    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    public void WriteTo(pb::CodedOutputStream output) {
      // An empty map writes nothing, so an empty response encodes to zero bytes.
      readyStates_.WriteTo (output, _map_readyStates_codec);
    }

    public int CalculateSize() {
      int size = 0;
      size += readyStates_.CalculateSize (_map_readyStates_codec);
      return size;
    }

    public void MergeFrom(ReadyRoundResponse other) {
      if (other == null) {
        return;
      }
      // Adds other's entries through MapField.Add; entries present only here stay.
      readyStates_.Add (other.readyStates_);
    }

    public void MergeFrom(pb::CodedInputStream input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
        switch(tag) {
          default:
            input.SkipLastField();
            break;
          case 10: {
            // One tag-10 record per entry, so this case repeats for each entry read.
            readyStates_.AddEntriesFrom(input, _map_readyStates_codec);
            break;
          }
        }
      }
    }
  }

  #endregion

}

#endregion Designer generated code
